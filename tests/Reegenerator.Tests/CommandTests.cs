/*
 * Clicks the package's menu commands, made fresh each time by CreateMenuCommands, with the given
 * items as the IDE selection, and checks the files, item metadata and solution settings they
 * leave. Click returns false when a command does not apply to the selection, which the tests use
 * to check when each command is offered. Message boxes a command opens are answered in order by
 * DialogAnswers. The class belongs to the WinForms dialogs collection, so it never runs in
 * parallel with the other dialog tests.
 */
namespace Reegenerator.Tests
{
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.VisualStudio.Shell;
    using VisualStudio;
    using Xunit;

    /// <summary> The package's menu commands, made as its start makes them and clicked with items selected in the stand-in. </summary>
    [Collection("WinForms dialogs")]
    public class CommandTests
    {
        /// <summary>
        /// A minimal schema: a single string Order element.
        /// </summary>
        private const string Schema = @"<?xml version=""1.0""?><xs:schema xmlns:xs=""http://www.w3.org/2001/XMLSchema""><xs:element name=""Order"" type=""xs:string"" /></xs:schema>";

        private static bool Click(Ide ide, int id, params object[] selection)
        {
            // No answers are queued, so these clicks are not expected to ask anything.
            return Click(ide, id, new string[0], selection);
        }

        private static bool Click(Ide ide, int id, string[] answers, params object[] selection)
        {
            // The selection is replaced, not added to.
            ide.Selection.Clear();
            ide.Selection.AddRange(selection);
            // Single requires exactly one command with this ID among those created.
            OleMenuCommand command = ide.CreateMenuCommands().Single(c => c.CommandID.ID == id);
            // Message boxes during the click are answered from answers, and answering stops when
            // the click returns.
            using (new DialogAnswers(answers, true))
            {
                return ide.Click(command);
            }
        }

        private static string InFolder(Ide ide, string path)
        {
            return Path.Combine(ide.Model.Directory, path);
        }

        private static ItemModel AddFile(Ide ide, string path, string content)
        {
            File.WriteAllText(InFolder(ide, path), content);
            // Adds the file to ClassLibrary's project by its full path.
            return ide.Model.FindProject(@"ClassLibrary\ClassLibrary.csproj").AddFile(InFolder(ide, path), null);
        }

        [Fact]
        public void AttachXsdAttachesTheBuiltInRendererToSchemasOnly()
        {
            Ide ide = Example.Open();
            ItemModel xsd = AddFile(ide, "ClassLibrary/Orders.xsd", Schema);

            // A C# file is refused.
            Assert.False(Click(ide, 0x111, Example.Item(ide, "ClassLibrary/Class1.cs")));
            Assert.True(Click(ide, 0x111, xsd));
            Assert.Contains("class Order", File.ReadAllText(InFolder(ide, "ClassLibrary/Orders.Designer.cs")));
            Assert.Equal("RgenRenderer", xsd.GetMetadata("Generator"));
            // A schema that already has a renderer attached is refused the second time.
            Assert.False(Click(ide, 0x111, xsd));
        }

        [Theory]
        [InlineData("Yes", false)]
        [InlineData("No", true)]
        public void DetachAsksWhetherToDeleteTheGeneratedFile(string answer, bool kept)
        {
            Ide ide = Example.Open();
            ItemModel xsd = AddFile(ide, "ClassLibrary/Orders.xsd", Schema);
            Assert.True(Click(ide, 0x111, xsd));

            // The question is answered from the data: Yes deletes Orders.Designer.cs, No keeps it.
            Assert.True(Click(ide, 0x112, new[] { answer }, xsd));
            Assert.Equal(kept, File.Exists(InFolder(ide, "ClassLibrary/Orders.Designer.cs")));
            Assert.Null(xsd.GetMetadata("RgenAttachInfo"));
            // A missing Generator value and an empty one are both accepted.
            Assert.Equal(string.Empty, xsd.GetMetadata("Generator") ?? string.Empty);
            // Nothing is attached any more, so a second click is refused.
            Assert.False(Click(ide, 0x112, xsd));
        }

        [Fact]
        public void RunRenderersRunsEachSelectedItemAndDisableStopsIt()
        {
            Ide ide = Example.Open();
            Assert.True(ide.RunCustomTool(Example.Item(ide, "RenderersLibrary/Seasons.rgt")));
            ItemModel seasons = Example.Item(ide, "ClassLibrary/Seasons.xml");
            ItemModel xsd = AddFile(ide, "ClassLibrary/Orders.xsd", Schema);
            Assert.True(Click(ide, 0x111, xsd));
            // Deleted so that its return below shows the click regenerated it.
            File.Delete(InFolder(ide, "ClassLibrary/Orders.Designer.cs"));

            Assert.True(Click(ide, 0x118, seasons, xsd));
            Assert.Contains("    // Spring", File.ReadAllText(InFolder(ide, "ClassLibrary/Seasons.Designer.cs")));
            Assert.True(File.Exists(InFolder(ide, "ClassLibrary/Orders.Designer.cs")));

            // Seasons.xml is refused 0x114 while enabled; once 0x113 has run on both items, 0x118
            // and a second 0x113 are refused for it, until 0x914 makes 0x118 work again.
            Assert.False(Click(ide, 0x114, seasons));
            Assert.True(Click(ide, 0x113, seasons, xsd));
            Assert.False(Click(ide, 0x118, seasons));
            Assert.False(Click(ide, 0x113, seasons));
            Assert.True(Click(ide, 0x914, seasons));
            Assert.True(Click(ide, 0x118, seasons));
        }

        [Theory]
        [InlineData(0x140, "Seasons.rgt.cs")]
        [InlineData(0x150, "Seasons.Designer.cs")]
        public void ViewCodeOpensTheTemplatesCodeFile(int id, string file)
        {
            Ide ide = Example.Open();
            Assert.True(ide.RunCustomTool(Example.Item(ide, "RenderersLibrary/Seasons.rgt")));
            // Refused while no document is open.
            Assert.False(Click(ide, id));
            // The template becomes the active document, which the command needs.
            ide.OpenDocument(InFolder(ide, "RenderersLibrary/Seasons.rgt"));

            Assert.True(Click(ide, id));
            // Each ID opens its own file beside the template: Seasons.rgt.cs or
            // Seasons.Designer.cs.
            Assert.Equal(InFolder(ide, "RenderersLibrary/" + file), ide.ActiveDocumentModel.FullName);
        }

        [Fact]
        public void DebugStartsTheIdeOnTheSolutionInAReegeneratorConfiguration()
        {
            Ide ide = Example.Open();
            Assert.True(ide.RunCustomTool(Example.Item(ide, "RenderersLibrary/Seasons.rgt")));
            ProjectModel renderers = ide.Model.FindProject(@"RenderersLibrary\RenderersLibrary.csproj");
            // A project other than the renderers project is refused.
            Assert.False(Click(ide, 0x116, ide.Model.FindProject(@"ClassLibrary\ClassLibrary.csproj")));

            Assert.True(Click(ide, 0x116, renderers));
            string solution = File.ReadAllText(ide.Model.FullName);
            // The renderers project's line in the Reegenerator|Any CPU configuration has Build.0,
            // so that project is built there; the first project's entry has none.
            Assert.Contains("Reegenerator|Any CPU.Build.0", solution.Split('\n').Single(l => l.Contains(renderers.Guid + ".Reegenerator|Any CPU.Build")));
            Assert.DoesNotContain(ide.Model.Projects[0].Guid + ".Reegenerator|Any CPU.Build.0", solution);
            // The debug start action is set only in the Reegenerator configuration.
            Assert.Equal("Program", renderers.GetProperty("StartAction", "Reegenerator"));
            // Debugging starts the IDE's own executable with the quoted solution path as its
            // argument.
            Assert.Equal(ide.Dte.FullName + " \"" + ide.Model.FullName + "\"", ((SolutionBuildNode)ComProxy.TargetOf(ide.Dte.Solution.SolutionBuild)).DebugStarted);
        }

        [Fact]
        public void UpgradeReferencesThisVersionOfReegenerator()
        {
            Ide ide = Example.Open();
            ProjectModel renderers = ide.Model.FindProject(@"RenderersLibrary\RenderersLibrary.csproj");
            // A reference without a version is refused.
            Assert.False(Click(ide, 0x117, renderers));
            string file = renderers.FullName;
            // Pins the reference to an assembly version, then reopens so the model reads the
            // edited project file.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<Reference Include=\"Jalrovel.Reegenerator\" />", "<Reference Include=\"Jalrovel.Reegenerator, Version=1.0.0.0\" />"));
            ide = Example.Reopen(ide);
            renderers = ide.Model.FindProject(@"RenderersLibrary\RenderersLibrary.csproj");

            Assert.True(Click(ide, 0x917, renderers));
            // The reference is found by its Include prefix; its one child element holds the path,
            // whose backslashes are turned into slashes so that it resolves on any platform.
            XElement reference = XDocument.Load(file).Descendants().Single(e => e.Name.LocalName == "Reference" && ((string)e.Attribute("Include")).StartsWith("Jalrovel.Reegenerator"));
            Assert.Equal(Path.Combine(Jalrovel.Reegenerator.Constants.ReegeneratorDir, "Jalrovel.Reegenerator.dll"),
                         Path.GetFullPath(Path.Combine(renderers.Directory, reference.Elements().Single().Value.Replace('\\', '/'))));
            // Once upgraded, the project is refused again.
            Assert.False(Click(ide, 0x117, renderers));
        }

        /// <summary>
        /// ReplaceSelecteedLines is the mode text found in PropertySnippet.cs, which the test swaps
        /// for the mode under test; replacing the selection keeps the line's indentation, replacing
        /// the line drops it, and inserting keeps prop.
        /// </summary>
        [Theory]
        [InlineData("ReplaceSelecteedLines", "    public int Value { get; set; }\n")]
        [InlineData("ReplaceCurrentLine", "public int Value { get; set; }\n")]
        [InlineData("InsertAfterCurrentLine", "    prop\npublic int Value { get; set; }\n")]
        public void RunSnippetPlacesItsTextAsItsModeSaysInOneUndoStep(string mode, string lines)
        {
            Ide ide = Example.Open();
            Assert.True(ide.RunCustomTool(Example.Item(ide, "RenderersLibrary/Seasons.rgt")));
            string snippet = InFolder(ide, "RenderersLibrary/PropertySnippet.cs");
            File.WriteAllText(snippet, File.ReadAllText(snippet).Replace("ReplaceSelecteedLines", mode));
            File.WriteAllText(InFolder(ide, "ClassLibrary/Class1.cs"), "class C\n{\n    prop\n}\n");
            DocumentModel document = ide.OpenDocument(InFolder(ide, "ClassLibrary/Class1.cs"));
            document.Anchor = document.OffsetOf(3, 5);
            document.Active = document.OffsetOf(3, 9);

            Assert.True(Click(ide, 0x131));
            Assert.Equal("class C\n{\n" + lines + "}\n", document.Text);
            var undo = (UndoContextNode)ComProxy.TargetOf(ide.Dte.UndoContext);
            // Exactly one undo context, named Reegenerator Snippet, was closed, and none is left
            // open.
            Assert.Equal(new[] { "Reegenerator Snippet" }, undo.Closed);
            Assert.False(undo.IsOpen);
        }
    }
}
