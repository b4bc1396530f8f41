/*
 * Each test writes marked .rgt text to a temporary file and opens it in a TextEditor bound to the
 * SimpleTutorial solution. Open then puts the caret where the '¦' stood, and the test asserts on
 * one editor feature: classification spans, outlining regions, completion lists, the error list,
 * Enter handling or marker matching. Every position in the assertions is an offset into
 * editor.Text, which no longer holds the mark. Most cases prepend T so that the text begins with a
 * Template directive.
 */
namespace Reegenerator.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using Jalrovel.Reegenerator.Language;
    using Microsoft.VisualStudio.Text;
    using VisualStudio;
    using Xunit;

    /// <summary> The package's .rgt editor parts, run in the stand-in editor. '¦' marks the caret and is removed. </summary>
    public class EditorTests
    {
        /// <summary>
        /// Template directive line that most cases put first; the expected completions and
        /// outlining regions below assume it is there.
        /// </summary>
        private const string T = "<%@ Template Language=\"C#\" ClassName=\"X\" %>";

        private static TextEditor Open(string marked)
        {
            // A new GUID name on every call keeps repeated or concurrent tests from writing to the
            // same file.
            string path = Path.Combine(Path.GetTempPath(), "rgen-" + Guid.NewGuid().ToString("N") + ".rgt");
            File.WriteAllText(path, marked.Replace("¦", string.Empty));
            TextEditor editor = TextEditor.Open(new Ide(Path.Combine(Example.SourceDirectory, "SimpleTutorial.sln")), path);
            // The file is deleted right after opening, so the tests rely on the editor already
            // holding its text and only read editor.Text afterwards.
            File.Delete(path);
            int caret = Math.Max(0, marked.IndexOf('¦'));
            string before = marked.Substring(0, caret);
            // Only '\n' is counted, so "\r\n" is one break and the '\r' stays on the earlier line;
            // with no '\n', LastIndexOf gives -1 and the column equals the caret offset.
            editor.MoveCaret(before.Count(c => c == '\n'), caret - before.LastIndexOf('\n') - 1);
            return editor;
        }

        [Fact]
        public void ColouringGivesOneSpanPerAtomWithItsClassification()
        {
            var editor = Open("<%@ Import Namespace=\"S\" %>\r\nHi <%= x %>\r\nyou");

            var spans = editor.Classify(new Span(0, editor.Text.Length)).Select(s => s.Value.Substring(6) + " " + editor.Text.Substring(s.Key.Start, s.Key.Length));
            Assert.Equal(
                new[] { "DirectiveMarker <%@", "DirectiveName Import", "Attribute Namespace", "Attribute =", "String \"S\"", "DirectiveMarker %>",
                        "Text Hi ", "DirectiveMarker <%=", "Script  x ", "DirectiveMarker %>", "Text \r\nyou" },
                spans);
            // A line that starts inside an atom gets the rest of that atom.
            var last = editor.Classify(editor.Lines()[2]).Single();
            Assert.Equal("Rgt - Text", last.Value);
            Assert.Equal("you", editor.Text.Substring(last.Key.Start, last.Key.Length));
        }

        [Fact]
        public void OutliningFoldsTheDirectivesTheRenderBodyAndEachMethodBody()
        {
            // A Template directive, an Import, the body text "Hi" and two Method blocks, which
            // should give four regions.
            var editor = Open(T + "\r\n<%@ Import Namespace=\"S\" %>\r\nHi\r\n<%@ Method Name=\"M\" %>\r\nm\r\n<%/ Method %>\r\n<%@ Method Name=\"N\" %>\r\nn\r\n<%/ Method %>");

            // The first region starts right after the Template directive and covers the Import.
            // The body region covers "Hi\r\n". Each method region runs from just after its
            // header's "%>" through its closing "<%/ Method %>".
            Assert.Equal(
                new[] { "\r\n<%@ Import Namespace=\"S\" %>", "Hi\r\n", "\r\nm\r\n<%/ Method %>", "\r\nn\r\n<%/ Method %>" },
                editor.OutliningRegions().Select(r => editor.Text.Substring(r.Start, r.Length)));
        }

        /// <summary>
        /// Each case pairs marked text with the display texts expected, in order and joined by '|';
        /// an empty string means nothing is offered, as with the caret inside "%&gt;".
        /// </summary>
        [Theory]
        [InlineData("¦", "<%@ Template")]
        [InlineData("<%@ T¦", "Template")]
        [InlineData(T + "\r\n<%@ I¦", "Import|Method")]
        [InlineData(T + "\r\nHi\r\n<%@ M¦", "Method")]
        [InlineData(T + "\r\n<%@ Import ¦ %>", "Namespace")]
        [InlineData(T + "\r\n<%@ Method Name=\"M\" ¦ %>\r\n<%/ Method %>", "ReturnType|EndsWithNewLine|DefineOutputParameter")]
        [InlineData(T + "\r\n<%@ Import Namespace=\"S\" ¦", "%>")]
        [InlineData(T + "\r\n<%@ Method Name=\"M\" %>\r\n<%= x %>¦", "<% %>|<%= %>|<%/ Method %>")]
        [InlineData(T + "\r\n<%@ Method Name=\"M\" %¦>", "")]
        public void CompletionOffersWhatFitsTheCaret(string marked, string offered)
        {
            var editor = Open(marked);

            // Join makes both order and count significant.
            Assert.Equal(offered, string.Join("|", editor.Complete().Select(o => o.DisplayText)));
        }

        [Fact]
        public void ErrorListHoldsEachSyntaxErrorAtItsLineAndColumnAndFollowsEdits()
        {
            // Two errors: an Import without Namespace, and an unknown Foo directive indented by
            // two spaces.
            string text = T + "\r\n<%@ Import %>\r\n  <%@ Foo %>";
            var editor = Open(text + "¦");
            // The expected list comes from the parser itself, with each error's zero-based
            // position turned into one-based line and column, so the editor's list is compared
            // with what Script reports for the same text.
            Func<string, string[]> expected = t => Script.FromTemplate(t).AllErrors.Select(e =>
            {
                int line, column;
                Script.FromTemplate(t).AnLex.GetLineIndexOfPosition(e.Position, out line, out column);
                return string.Format("{0},{1}: {2}", line + 1, column + 1, e.Message);
            }).ToArray();

            Assert.Equal(new[] { "2,5: The Import directive needs the attribute 'Namespace'.", "3,7: Unknown directive 'Foo'." }, expected(text));
            Assert.Equal(expected(text), editor.Errors().Select(e => string.Format("{0},{1}: {2}", e.Line, e.Column, e.Description)));

            editor.MoveCaret(2, 9);
            editor.Type("d");
            Assert.Equal(expected(editor.Text), editor.Errors().Select(e => string.Format("{0},{1}: {2}", e.Line, e.Column, e.Description)));
            // Index 1 is the second error, the renamed directive.
            Assert.Contains("'Food'", editor.Errors()[1].Description);
        }

        [Fact]
        public void ClosingTheViewTakesItsErrorsOffTheListForGood()
        {
            var editor = Open(T + "\r\n<%@ Import %>¦");
            // The only error is the missing Namespace attribute.
            Assert.Single(editor.Errors());

            editor.CloseView();
            Assert.Empty(editor.Errors());
            // The buffer outlives the view: later edits to it bring no entries back.
            editor.Type(" ");
            Assert.Empty(editor.Errors());
        }

        [Theory]
        [InlineData("<%@ T¦", "<%@ Template")]
        [InlineData(T + "\r\n<%@ Import ¦ %>", T + "\r\n<%@ Import \r\n %>")]
        public void EnterCommitsTheSelectedCompletionElseBreaksTheLine(string marked, string text)
        {
            var editor = Open(marked);
            // In the first case Enter completes "T" to "Template". In the second, completions are
            // offered but Enter inserts "\r\n" at the caret.
            Assert.NotEmpty(editor.Complete());

            editor.PressEnter();
            Assert.Equal(text, editor.Text);
        }

        [Theory]
        [InlineData("¦<%@ Import Namespace=\"S\" %>")]
        [InlineData("<%@ Import Namespace=\"S\" %>¦")]
        public void MarkerPartnerOfADirectiveOpenerIsItsCloser(string marked)
        {
            // The caret sits either just before "<%@" or just after "%>" of the Import, and both
            // must mark the same pair; the trailing "x <%= y %>" adds a marker pair that must stay
            // unmarked.
            var editor = Open(T + "\r\n" + marked + "\r\nx <%= y %>");

            var pair = editor.MarkedSpans().OrderBy(s => s.Start).Select(s => editor.Text.Substring(s.Start, s.Length) + "@" + editor.LineColumn(s.Start));
            // Columns here are one-based: "<%@ Import Namespace=\"S\" " is 25 characters, so the
            // closer starts at column 26.
            Assert.Equal(new[] { "<%@@2:1", "%>@2:26" }, pair);
        }
    }
}
