/*
 * Drives the example solution through its custom tools. Running RgenTemplate on
 * RenderersLibrary/Seasons.rgt builds the renderer, and running the tool on
 * ClassLibrary/Seasons.xml then renders output files beside that item. Generated is the starting
 * point most tests share. The others alter the template, the attach info held by an item's
 * DirectivesManager, or the renderer's code-behind before running, then check the error list,
 * which files exist on disk and how project items nest.
 */
namespace Reegenerator.Tests
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Jalrovel.Reegenerator.Generators;
    using Jalrovel.Reegenerator.Generators.Renderer;
    using Microsoft.VisualStudio.Shell.Interop;
    using VisualStudio;
    using Xunit;

    public class RendererTests
    {
        private static string Text(Ide ide, string path)
        {
            // Paths are taken relative to the solution folder.
            return File.ReadAllText(Path.Combine(ide.Model.Directory, path));
        }

        /// <summary> RgenTemplate makes the renderer, which RgenRenderer runs on Seasons.xml. </summary>
        private static Ide Generated()
        {
            Ide ide = Example.Open();
            // The joined error list becomes the failure message, so a failed tool run shows its
            // reasons.
            Assert.True(ide.RunCustomTool(Example.Item(ide, "RenderersLibrary/Seasons.rgt")), string.Join("\n", ide.Errors));
            return ide;
        }

        [Fact]
        public void TheTutorialTemplateRendersOneLinePerSeason()
        {
            Ide ide = Generated();
            Assert.True(ide.RunCustomTool(Example.Item(ide, "ClassLibrary/Seasons.xml")), string.Join("\n", ide.Errors));

            string output = Text(ide, "ClassLibrary/Seasons.Designer.cs");
            // A byte order mark may lead the output, so it is trimmed before the header comment is
            // checked.
            Assert.StartsWith("// -------", output.TrimStart('\uFEFF'));
            // Each line must be four spaces, "// ", one word and '\r'; in Multiline mode '$'
            // matches only before '\n', so this expects CRLF line ends.
            Assert.Equal(new[] { "Spring", "Summer", "Autumn", "Winter" }, Regex.Matches(output, @"^    // (\w+)\r$", RegexOptions.Multiline).Cast<Match>().Select(m => m.Groups[1].Value));
            // The output nests under the xml item, and the xml item names it in LastGenOutput.
            Assert.Equal("Seasons.xml", Example.Item(ide, "ClassLibrary/Seasons.Designer.cs").Parent.Name);
            Assert.Equal("Seasons.Designer.cs", Example.Item(ide, "ClassLibrary/Seasons.xml").GetMetadata("LastGenOutput"));
        }

        [Fact]
        public void ATemplateWithASyntaxErrorIsReportedAtItsLineAndWritesNoCode()
        {
            Ide ide = Example.Open();
            string rgt = Path.Combine(ide.Model.Directory, "RenderersLibrary", "Seasons.rgt");
            // Renaming Namespace to Space leaves the Import without its needed attribute, a syntax
            // error in the template.
            File.WriteAllText(rgt, File.ReadAllText(rgt).Replace("<%@ Import Namespace=\"System.Linq\" %>", "<%@ Import Space=\"System.Linq\" %>"));

            Assert.False(ide.RunCustomTool(Example.Item(ide, "RenderersLibrary/Seasons.rgt")));
            ErrorEntry error = ide.Errors.First(e => !e.IsWarning);
            Assert.Equal(6, error.Line);
            Assert.True(error.Column > 1);
            Assert.False(File.Exists(Path.ChangeExtension(rgt, ".Designer.cs")));
        }

        [Theory]
        [InlineData(DirectivesManager.EDirectivesStorageType.ProjectFile)]
        [InlineData(DirectivesManager.EDirectivesStorageType.SolutionAdditionalFile)]
        public void AttachThenDetachKeepsTheInfoInItsStorageAndRestoresTheCustomTool(DirectivesManager.EDirectivesStorageType storage)
        {
            Ide ide = Generated();
            // A copy of Seasons.xml gives a new item with no attach info yet.
            File.Copy(Path.Combine(ide.Model.Directory, "ClassLibrary", "Seasons.xml"), Path.Combine(ide.Model.Directory, "ClassLibrary", "More.xml"));
            ide.Model.Projects[0].AddFile(Path.Combine(ide.Model.Directory, "ClassLibrary", "More.xml"), null);
            var item = Example.Wrapper(ide, "ClassLibrary/More.xml");
            // The tool that Attach should remember and Detach should put back.
            item.CustomTool = "OtherTool";
            // One renderer, named by its class and found through its project path.
            var info = new RgenAttachInfo
            {
                ExecutionTrigger = ExecutionTrigger.CustomTool,
                AttachedRenderers = new List<RgenAttachedRenderer> { new RgenAttachedRenderer { ClassName = "RenderersLibrary.Seasons", Item = @"RenderersLibrary\RenderersLibrary.csproj", ItemElementName = ItemChoiceType.ProjectName } },
            };
            // storage picks where attach info is kept: in the project file or in
            // RgenAttachedRenderers.xml in the solution folder.
            item.DirectivesManager.LoaderType = storage;
            item.DirectivesManager.Attach(info);

            string solutionFile = Path.Combine(ide.Model.Directory, "RgenAttachedRenderers.xml");
            // The solution-level file must mention More.xml in the SolutionAdditionalFile case and
            // in no other.
            Assert.Equal(storage == DirectivesManager.EDirectivesStorageType.SolutionAdditionalFile, File.Exists(solutionFile) && File.ReadAllText(solutionFile).Contains("More.xml"));
            // Reopening reads everything back from disk, so storage kind, old tool and new tool
            // are checked as saved, and the output file shows Attach also ran the renderer.
            var reread = Example.Wrapper(Example.Reopen(ide), "ClassLibrary/More.xml");
            Assert.Equal(storage, reread.DirectivesManager.LoaderType);
            Assert.Equal("OtherTool", reread.DirectivesManager.Directives.OldCustomTool);
            Assert.Equal("RgenRenderer", reread.CustomTool);
            Assert.True(File.Exists(Path.Combine(ide.Model.Directory, "ClassLibrary", "More.Designer.cs")));

            // With true, the asserts that follow expect both the generated More.Designer.cs file
            // and its project item to be gone, and the old tool restored.
            reread.DirectivesManager.Detach(true);
            Ide afterDetach = Example.Reopen(ide);
            var detached = Example.Wrapper(afterDetach, "ClassLibrary/More.xml");
            Assert.Null(detached.DirectivesManager.Directives);
            Assert.Equal("OtherTool", detached.CustomTool);
            Assert.False(File.Exists(Path.Combine(ide.Model.Directory, "ClassLibrary", "More.Designer.cs")));
            Assert.Null(Example.Item(afterDetach, "ClassLibrary/More.Designer.cs"));
        }

        [Fact]
        public void ASecondRendererWritesItsOwnFileBesideTheItem()
        {
            Ide ide = Generated();
            var item = Example.Wrapper(ide, "ClassLibrary/Seasons.xml");
            RgenAttachInfo info = item.DirectivesManager.Directives;
            // The clone differs only in Extension, so its output is named after the item with that
            // extension: Seasons.txt.
            RgenAttachedRenderer second = RgenAttachedRenderer.Clone(info.AttachedRenderers[0]);
            second.Extension = "txt";
            info.AttachedRenderers.Add(second);
            // The changed list must be saved before the tool runs, so the run sees two renderers.
            item.DirectivesManager.Save();

            Assert.True(ide.RunCustomTool(Example.Item(ide, "ClassLibrary/Seasons.xml")), string.Join("\n", ide.Errors));
            Assert.Contains("    // Winter", Text(ide, "ClassLibrary/Seasons.txt"));
            Assert.Equal("Seasons.xml", Example.Item(ide, "ClassLibrary/Seasons.txt").Parent.Name);
            Assert.Contains("    // Winter", Text(ide, "ClassLibrary/Seasons.Designer.cs"));
        }

        [Theory]
        [InlineData("RenderersLibrary.Missing", null, "Renderer class RenderersLibrary.Missing cannot be found")]
        [InlineData("RenderersLibrary.Seasons", "this.RenderItem(attr.Value)", "Project RenderersLibrary failed to build")]
        public void ARendererThatCannotBeLoadedGivesAClearErrorAndNoOutput(string className, string codeToBreak, string message)
        {
            Ide ide = Generated();
            var item = Example.Wrapper(ide, "ClassLibrary/Seasons.xml");
            // In the first case no such class exists. In the second the class stays and the
            // code-behind is broken below.
            item.DirectivesManager.Directives.AttachedRenderers[0].ClassName = className;
            item.DirectivesManager.Save();
            if (codeToBreak != null)
            {
                string codeBehind = Path.Combine(ide.Model.Directory, "RenderersLibrary", "Seasons.rgt.cs");
                // Passing attr in place of attr.Value makes the code-behind fail to compile, so
                // the renderer project cannot build.
                File.WriteAllText(codeBehind, File.ReadAllText(codeBehind).Replace(codeToBreak, "this.RenderItem(attr)"));
            }

            Assert.False(ide.RunCustomTool(Example.Item(ide, "ClassLibrary/Seasons.xml")));
            Assert.Contains(ide.Errors, e => e.Description.Contains(message));
            // Neither failure may leave the output file on disk.
            Assert.False(File.Exists(Path.Combine(ide.Model.Directory, "ClassLibrary", "Seasons.Designer.cs")));
        }

        [Fact]
        public void TheAboutBoxMarksAnUnlicensedCopy()
        {
            string id;
            ((IVsInstalledProduct)Example.Open().Package).ProductID(out id);
            Assert.EndsWith(" - NOT LICENSED FOR COMMERCIAL USE", id);
        }
    }
}
