// Stand-in for Visual Studio (not a rebuild of it): the host verb that opens a file in the stand-in editor (Editor/)
// and prints what the package's editor parts give it: colours per line, outlining regions, Error List entries and,
// at a caret position, the highlighted directive marker pair and the completions that Ctrl+Space offers.
namespace VisualStudio
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Microsoft.VisualStudio.Text;

    public static partial class Program
    {
        [Verb("editor", "<file.rgt> [<line> <column>]", "Opens the file (path relative to the solution folder) in the editor and prints per line its classification spans, then its outlining regions and Error List entries; given a caret (1-based line and column), also the directive marker pair highlighted there and the completions offered there.")]
        private static int EditorVerb(Ide ide, string[] args)
        {
            return ShowEditor(TextEditor.Open(ide, Path.IsPathRooted(args[0]) ? args[0] : Path.Combine(ide.Model.Directory, args[0])), args);
        }

        private static int ShowEditor(TextEditor editor, string[] args)
        {
            string text = editor.Text;
            Console.WriteLine("{0} (content type {1})", Path.GetFileName(editor.FilePath), editor.ContentType);
            List<Span> lines = editor.Lines();
            for (int i = 0; i < lines.Count; i++)
            {
                Console.WriteLine("{0,4}| {1}", i + 1, text.Substring(lines[i].Start, lines[i].Length));
                foreach (var classified in editor.Classify(lines[i]))
                {
                    Span? part = classified.Key.Intersection(lines[i]);
                    if (part.HasValue && part.Value.Length > 0)
                    {
                        Console.WriteLine("      {0,-28} {1}", classified.Value, Quote(text.Substring(part.Value.Start, part.Value.Length)));
                    }
                }
            }

            Console.WriteLine("Outlining regions:");
            editor.OutliningRegions().ForEach(r => Console.WriteLine("  {0} - {1}", editor.LineColumn(r.Start), editor.LineColumn(r.End)));
            Console.WriteLine("Error List:");
            List<ErrorEntry> errors = editor.Errors();
            errors.ForEach(e => Console.WriteLine("  line {0}, column {1}: {2}", e.Line, e.Column, e.Description));
            if (errors.Count == 0)
            {
                Console.WriteLine("  (none)");
            }

            if (args.Length >= 3)
            {
                editor.MoveCaret(int.Parse(args[1]) - 1, int.Parse(args[2]) - 1);
                string caret = args[1] + ":" + args[2];
                List<Span> marked = editor.MarkedSpans().OrderBy(s => s.Start).ToList();
                Console.WriteLine(marked.Count == 0 ? "No directive marker at " + caret + "." : "Directive marker pair at " + caret + ": "
                    + string.Join(" and ", marked.Select(s => Quote(text.Substring(s.Start, s.Length)) + " at " + editor.LineColumn(s.Start))));
                Console.WriteLine("Completions at {0}:", caret);
                List<CompletionOffer> offers = editor.Complete();
                offers.ForEach(o => Console.WriteLine(o.InsertionText == o.DisplayText ? "  " + o.DisplayText : string.Format("  {0,-24} inserts {1}", o.DisplayText, Quote(o.InsertionText))));
                if (offers.Count == 0)
                {
                    Console.WriteLine("  (none)");
                }
            }
            return 0;
        }

        private static string Quote(string text)
        {
            return "\"" + text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t") + "\"";
        }
    }
}
