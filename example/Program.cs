// Does the host's part: lists the action, shows its options and runs it on one job.
using System;
using System.Xml.Linq;
using pellenix.publisher.plugins;
using pellenix.publisher.system;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: example <job.xml> <source file>");
    return 1;
}

var plugin = new PostActionMove();
// The plug-in implements both interfaces explicitly, so its members are reachable only through
// these interface-typed references.
IPublishingAction action = plugin;
IActionOptions options = plugin;
if (action.IsVisible)
    Console.WriteLine(action.Description);
Console.WriteLine(options.OptionsHelp);
Console.WriteLine(options.OptionsXML);

// ExecutePostPublishing takes its destination folder from this document's options and moves the
// file named by Source.
var job = new PublishingJob { XML = XDocument.Load(args[0]), Source = args[1] };
Console.WriteLine("ExecutePrePublishing: " + action.ExecutePrePublishing(job));
var result = new PublishingResult();
// Any exception during the move is recorded as an event in result, printed below.
Console.WriteLine("ExecutePostPublishing: " + action.ExecutePostPublishing(job, ref result));
foreach (var e in result.Events)
    Console.WriteLine(e);
// Exit code is 0 even when the move returned false.
return 0;
