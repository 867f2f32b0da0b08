/*
 * Moves a publishing job's source file into a destination folder once publishing has finished,
 * taking that folder from the job's pubcore XML. After publishing, the action looks for the extern
 * element whose assembly class names this plugin. It reads that element's option entries into
 * m_parameters and m_commandline, then treats the first parameter as the destination. When no
 * options have been parsed, OptionsXML builds a single destfolder option on first use. The Safe
 * extension lets chains of XML lookups stop quietly at the first null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using pellenix.publisher.system;

namespace pellenix.publisher.plugins
{
    public static class TypeExtensions
    {
        /// <summary>
        /// Returns null without calling getf when el is null, so calls such as a.Safe(f).Safe(g)
        /// yield null instead of throwing partway along the chain.
        /// </summary>
        public static Y Safe<T, Y>(this T el, Func<T, Y> getf) where Y : class
        {
            return (el == null) ? null : getf(el);
        }
    }
    /// <summary>
    /// Move the source document to a given folder
    /// </summary>
    public class PostActionMove : IPublishingAction, IActionOptions
    {
        #region IPublishingAction Members

        bool IPublishingAction.IsVisible
        {
            get { return true; }
        }

        string IPublishingAction.Description
        {
            get { return "Move source file to folder from parameters"; }
        }

        bool IPublishingAction.ExecutePrePublishing(PublishingJob job)
        {
            return true;
        }

        bool IPublishingAction.ExecutePostPublishing(PublishingJob job, ref PublishingResult result)
        {
            // If the XML has no root or no actions element, actions is null. ParseOptions then
            // returns false and leaves the options, parameters and command line exactly as they
            // were.
            XElement actions = job.XML.Root.Safe(x => x.Element(m_pc + "actions"));
            //Load information from pubcore file
            ParseOptions(actions);

            bool rc = false;
            try
            {
                //Create destnation folder if requires
                if (m_parameters != null && m_parameters.Count > 0)
                {
                    // Parameters are stored per option as the key (if not blank) followed by the
                    // value (if not blank). An option with an empty key and the value "out" gives
                    // ["out"], but the key "-d" with the value "out" gives ["-d", "out"], making
                    // index 0 the key.
                    string destFolder = m_parameters[0];
                    if (!Directory.Exists(destFolder))
                        Directory.CreateDirectory(destFolder);
                    // A missing source file leaves rc false and adds no event to the result.
                    if (File.Exists(job.Source))
                    {
                        //Move the file
                        File.Move(job.Source, Path.Combine(destFolder, Path.GetFileName(job.Source)));
                        rc = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from creating the folder or moving the file becomes an error event
                // carrying the exception message, and the action returns false.
                result.AddEvent(PublishingResult.EventType.IsError, PublishingResult.EventSource.PluginAction, default(exitCodeCollection.ErrorsAndWarnings),
                                       String.Format("PostActionMove plugin PostPublishing action raise an exception: {0}", ex.Message));
                rc = false;
            }
            return rc;
        }

        #endregion

        #region IActionOptions Members

        string IActionOptions.OptionsHelp
        {
            get
            {
                return "Syntax: destfolder" + Environment.NewLine +
                    "\tdestfolder - Destination folder for source file;";
            }
        }

        XElement IActionOptions.OptionsXML
        {
            get
            {
                // With an empty key and an empty default, AddParameter adds the option element but
                // no parameters, and the command line stays empty.
                if (m_options == null)
                {
                    AddParameter("destfolder", "Destination folder for source file", true, "", "", "string", "", "");
                }
                return m_options;
            }
        }
        #endregion

        #region protected and private members

        protected XElement m_options;
        protected XNamespace m_pc = "http://www.pellenix.com/namespaces/pubcore";
        protected List<string> m_parameters = new List<string>();
        protected string m_commandline = string.Empty;

        /// <summary>
        /// The first call creates the options root and resets the parameters and command line.
        /// Every call then appends one option element.
        /// </summary>
        private bool AddParameter(string uniqName, string displayName, bool required, string description,
                                  string key, string type, string options, string defaultValue)
        {
            if (m_options == null)
            {
                m_options = new XElement(m_pc + "options");
                m_parameters.Clear();
                m_commandline = string.Empty;
            }

            m_options.Add(new XElement(m_pc + "option",
                new XAttribute("name", uniqName),
                new XAttribute("displayName", displayName),
                new XAttribute("required", required.ToString()),
                new XAttribute("description", description),
                new XAttribute("key", key),
                new XAttribute("type", type),
                new XAttribute("options", options),
                new XAttribute("defaultValue", defaultValue)));

            if (!string.IsNullOrEmpty(key) && !string.IsNullOrWhiteSpace(key))
                m_parameters.Add(key);

            if (!string.IsNullOrEmpty(defaultValue) && !string.IsNullOrWhiteSpace(defaultValue))
                m_parameters.Add(defaultValue);

            // The key and default are joined by a space and trimmed. The key "-d" with the default
            // "out" gives "-d out", while an empty key gives "out". Non-empty pieces are separated
            // by a single space.
            string param = String.Format("{0} {1}", key, defaultValue).Trim();
            if (!string.IsNullOrEmpty(m_commandline) && !string.IsNullOrEmpty(param))
                m_commandline += " ";
            m_commandline += param;
            return true;
        }

        private bool ParseOptions(XElement xelActions)
        {
            if (xelActions == null)
                return false;

            XElement xelOptions = null;
            List<XElement> externs = xelActions.Elements(m_pc + "extern").ToList();
            foreach (XElement extern_elem in externs)
            {
                // Matching needs an exact, case-sensitive class name. The first matching extern
                // wins, because the loop breaks on it.
                XAttribute attType = extern_elem.Safe(x => x.Element(m_pc + "assembly")).Safe(x => x.Attribute("class"));
                if (attType != null && attType.Value.Equals("pellenix.publisher.plugins.PostActionMove"))
                {
                    xelOptions = extern_elem.Safe(x => x.Element(m_pc + "options"));
                    break;
                }
            }
            if (xelOptions == null)
                return false;

            // The pubcore options element itself is kept, so OptionsXML returns that same element
            // afterwards instead of building a new one.
            m_options = xelOptions;
            m_parameters.Clear();
            m_commandline = string.Empty;

            List<XElement> options = m_options.Elements(m_pc + "option").ToList();
            foreach (XElement opt in options)
            {
                if (!string.IsNullOrWhiteSpace(opt.Attribute("key").Value))
                    m_parameters.Add(opt.Attribute("key").Value);

                // opt.Value is the element's combined text content, which acts as the option's
                // value.
                if (!string.IsNullOrWhiteSpace(opt.Value))
                    m_parameters.Add(opt.Value);

                // Uses the same "key value" joining as AddParameter, but skips pairs that are
                // blank after trimming.
                string param = String.Format("{0} {1}", opt.Attribute("key").Value, opt.Value).Trim();
                if (!string.IsNullOrWhiteSpace(param))
                {
                    if (!string.IsNullOrEmpty(m_commandline))
                        m_commandline += " ";
                    m_commandline += param;
                }
            }
            return true;
        }

        #endregion

    }
}
