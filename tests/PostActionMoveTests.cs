/*
 * Tests the move action's post-publishing step against job XML built in memory and a real source
 * file in a temporary folder. Each test checks the return value, where the file ends up and which
 * events were recorded. xUnit makes a new instance for each test, so each test gets its own
 * temporary directory, which Dispose deletes with its contents.
 */
using System;
using System.IO;
using System.Xml.Linq;
using pellenix.publisher.plugins;
using pellenix.publisher.system;
using Xunit;

public class PostActionMoveTests : IDisposable
{
    static readonly XNamespace pc = "http://www.pellenix.com/namespaces/pubcore";
    const string Plugin = "pellenix.publisher.plugins.PostActionMove";
    readonly string dir = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Builds pubcore/actions/extern with an assembly naming the action class and one option
    /// carrying the given key attribute and text.
    /// </summary>
    static XDocument Job(string cls, string key, string text) =>
        new XDocument(new XElement(pc + "pubcore", new XElement(pc + "actions", new XElement(pc + "extern",
            new XElement(pc + "assembly", new XAttribute("class", cls)),
            new XElement(pc + "options", new XElement(pc + "option", new XAttribute("key", key), text))))));

    /// <summary>
    /// The destination goes in the option text, with an empty key.
    /// </summary>
    static XDocument Job(string folder) => Job(Plugin, "", folder);

    string Source()
    {
        string path = Path.Combine(dir, "doc.txt");
        File.WriteAllText(path, "doc");
        return path;
    }

    /// <summary>
    /// A fresh result for each run keeps events from earlier runs out of the assertions.
    /// </summary>
    static bool Run(XDocument xml, string source, out PublishingResult result)
    {
        result = new PublishingResult();
        return ((IPublishingAction)new PostActionMove()).ExecutePostPublishing(new PublishingJob { XML = xml, Source = source }, ref result);
    }

    [Fact]
    public void MovesSourceIntoNewFolder()
    {
        string source = Source(), dest = Path.Combine(dir, "out", "sub");
        Assert.True(Run(Job(dest), source, out var result));
        Assert.True(File.Exists(Path.Combine(dest, "doc.txt")));
        Assert.False(File.Exists(source));
        Assert.Empty(result.Events);
    }

    [Fact]
    public void FailedMoveIsReportedAsError()
    {
        string source = Source(), dest = Path.Combine(dir, "out");
        Directory.CreateDirectory(dest);
        // A file already named doc.txt in the destination makes the move fail, so the action must
        // return false, record one error event and leave the source in place.
        File.WriteAllText(Path.Combine(dest, "doc.txt"), "old");
        Assert.False(Run(Job(dest), source, out var result));
        var e = Assert.Single(result.Events);
        Assert.Equal(PublishingResult.EventType.IsError, e.Type);
        Assert.Equal(PublishingResult.EventSource.PluginAction, e.Source);
        Assert.StartsWith("PostActionMove plugin PostPublishing action raise an exception: ", e.Message);
        Assert.Contains("already exists", e.Message);
        Assert.True(File.Exists(source));
    }

    [Fact]
    public void DefaultOptionsHoldDestFolder()
    {
        XElement options = ((IActionOptions)new PostActionMove()).OptionsXML;
        Assert.Equal("destfolder", (string)Assert.Single(options.Elements(pc + "option")).Attribute("name"));
    }

    [Fact]
    public void JobWithoutActionsOrMatchingExternMovesNothing()
    {
        string source = Source(), dest = Path.Combine(dir, "out");
        // An empty document, a root without actions and an extern for another class all return
        // false without moving the file, creating the folder or adding events.
        Assert.False(Run(new XDocument(), source, out _));
        Assert.False(Run(new XDocument(new XElement(pc + "pubcore")), source, out _));
        Assert.False(Run(Job("other.Action", "", dest), source, out var result));
        Assert.True(File.Exists(source));
        Assert.False(Directory.Exists(dest));
        Assert.Empty(result.Events);
    }

    [Fact]
    public void MissingSourceStillMakesFolder()
    {
        string dest = Path.Combine(dir, "out");
        // With no source file, the destination folder is still created but no error is reported.
        Assert.False(Run(Job(dest), Path.Combine(dir, "none.txt"), out var result));
        Assert.True(Directory.Exists(dest));
        Assert.Empty(result.Events);
    }

    [Fact]
    public void FolderInKeyAttributeIsUsed()
    {
        string source = Source(), dest = Path.Combine(dir, "out");
        // The path is given in the key attribute while the option text is empty.
        Assert.True(Run(Job(Plugin, dest, ""), source, out _));
        Assert.True(File.Exists(Path.Combine(dest, "doc.txt")));
    }
}
