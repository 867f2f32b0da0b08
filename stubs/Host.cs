// Stand-in for the publishing host's types that the plug-in uses; the host itself is not part of
// this project. Only the members that the plug-in and its example call are here.
using System.Collections.Generic;
using System.Xml.Linq;

namespace pellenix.publisher.system
{
    public interface IPublishingAction
    {
        bool IsVisible { get; }
        string Description { get; }
        bool ExecutePrePublishing(PublishingJob job);
        bool ExecutePostPublishing(PublishingJob job, ref PublishingResult result);
    }

    public interface IActionOptions
    {
        string OptionsHelp { get; }
        XElement OptionsXML { get; }
    }

    public class PublishingJob
    {
        public XDocument XML { get; set; }
        public string Source { get; set; }
    }

    public class exitCodeCollection
    {
        public enum ErrorsAndWarnings { }
    }

    public class PublishingResult
    {
        public enum EventType { IsError }
        public enum EventSource { PluginAction }

        public record Event(EventType Type, EventSource Source, exitCodeCollection.ErrorsAndWarnings Code, string Message);

        public List<Event> Events { get; } = new List<Event>();

        public void AddEvent(EventType type, EventSource source, exitCodeCollection.ErrorsAndWarnings code, string message)
        {
            Events.Add(new Event(type, source, code, message));
        }
    }
}
