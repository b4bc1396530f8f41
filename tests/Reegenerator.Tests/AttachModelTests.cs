/*
 * Drives the models behind the attach renderers dialog and the renderers manager against the
 * example solution, each test on a fresh copy. Most tests first run the Seasons.rgt custom tool so
 * that RenderersLibrary builds and its Seasons renderer can be loaded. Rows are built with Row and
 * validated through their owning AttachRenderersModel. Results are read back from the item
 * wrappers, from a reopened solution or from the generated Designer files. The tree helpers at the
 * end flatten the manager's and the assembly's trees so that tests can find nodes by name.
 */
namespace Reegenerator.Tests
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Jalrovel.Reegenerator.Generators;
    using Jalrovel.Reegenerator.Generators.Renderer;
    using Jalrovel.Reegenerator.VsPackage.UI;
    using Jalrovel.Reegenerator.Wrappers;
    using VisualStudio;
    using Xunit;
    using Storage = Jalrovel.Reegenerator.Generators.Renderer.DirectivesManager.EDirectivesStorageType;

    /// <summary> A renderer whose property has no default, so that attaching it needs a value. </summary>
    public class PrefixRenderer : CodeRenderer
    {
        /// <summary>
        /// Has no initializer, so it starts null; the attach model then reports "Prefix must be
        /// specified" until a value is set, as the second test shows.
        /// </summary>
        public string Prefix { get; set; }

        public override RenderResults Render()
        {
            // Writes nothing but Prefix, so any output of this renderer ends with the prefix;
            // DialogTests relies on that to tell a rendered file.
            Output.Write(Prefix);
            return GetResults();
        }
    }

    /// <summary> The models of the attach renderers dialog and of the renderers manager, on the example solution. </summary>
    public class AttachModelTests
    {
        /// <summary>
        /// Uses the $(SolutionDir) macro form that attach info stores; rows use it with either the
        /// ProjectPath or the ProjectName kind.
        /// </summary>
        private const string SeasonsProject = @"$(SolutionDir)\RenderersLibrary\RenderersLibrary.csproj";

        /// <summary> The example with its template run, so that RenderersLibrary builds. </summary>
        private static Ide Generated()
        {
            Ide ide = Example.Open();
            // On failure the IDE's collected errors become the assertion message.
            Assert.True(ide.RunCustomTool(Example.Item(ide, "RenderersLibrary/Seasons.rgt")), string.Join("\n", ide.Errors));
            return ide;
        }

        /// <summary> A copy of Seasons.xml added to ClassLibrary, nothing attached. </summary>
        private static ProjectItem AddXml(Ide ide, string name)
        {
            // The copy gets the same content as Seasons.xml, so the Seasons renderer gives it the
            // same "// Winter" output when it is attached later.
            string path = Path.Combine(ide.Model.Directory, "ClassLibrary", name);
            File.Copy(Path.Combine(ide.Model.Directory, "ClassLibrary", "Seasons.xml"), path);
            ide.Model.Projects[0].AddFile(path, null);
            // Looked up by solution-relative path; nothing is attached yet, so its
            // DirectivesManager holds defaults until something is saved.
            return Example.Wrapper(ide, "ClassLibrary/" + name);
        }

        /// <summary>
        /// Builds one renderer choice owned by model but does not add it to model.Renderers;
        /// callers add it when it should count in the model's checks, and can also validate it
        /// alone, as with the missing class.
        /// </summary>
        private static ChooseRendererModel Row(ChooseRenderersModel model, string className, string item, ItemChoiceType kind, string extension)
        {
            var renderer = new RgenAttachedRenderer { ClassName = className, Item = item, ItemElementName = kind, Extension = extension };
            return new ChooseRendererModel(model, new ChooseRendererModel.ConstructorInfo { Renderer = renderer });
        }

        private static string Text(Ide ide, string path)
        {
            return File.ReadAllText(Path.Combine(ide.Model.Directory, path));
        }

        [Fact]
        public void SaveLetsReegeneratorDecideStorageTriggerAndEnabledPerItem()
        {
            Ide ide = Generated();
            ProjectItem seasons = Example.Wrapper(ide, "ClassLibrary/Seasons.xml");
            // Seasons.xml gets non-default settings and saves them first, so that they can be told
            // apart from the defaults More.xml receives.
            seasons.DirectivesManager.Directives.ExecutionTrigger = ExecutionTrigger.Build;
            seasons.DirectivesManager.Directives.IsEnabled = false;
            seasons.DirectivesManager.LoaderType = Storage.SolutionAdditionalFile;
            seasons.DirectivesManager.Save();
            ProjectItem more = AddXml(ide, "More.xml");

            // More.xml comes first but has no directives, so every value offered comes from
            // Seasons.xml.
            var model = new AttachRenderersModel(ide.Dte, new List<ProjectItem> { more, seasons });
            // The only attached item's settings are offered; its renderers are not, the other item having none.
            Assert.Equal(Storage.SolutionAdditionalFile, model.StorageType);
            Assert.Equal((int)ExecutionTrigger.Build, model.ExecutionTrigger);
            Assert.Equal(0, model.IsEnabled);
            Assert.Empty(model.Renderers);
            Assert.False(model.AttachedRenderersMatching);

            // Undefined and -1 mean that each item keeps its own value: after the save Seasons.xml
            // still has its own settings and More.xml gets the defaults.
            model.StorageType = Storage.Undefined;
            model.ExecutionTrigger = -1;
            model.IsEnabled = -1;
            model.Renderers.Add(Row(model, "RenderersLibrary.Seasons", SeasonsProject, ItemChoiceType.ProjectPath, null));
            Assert.True(model.IsValid, model.ValidationMessage);
            // Saving also runs the renderer on the newly attached item, which is why
            // More.Designer.cs exists below.
            model.Save();

            // Reopening reads the solution back from disk, so these asserts check what was
            // written, not what the model holds.
            Ide reopened = Example.Reopen(ide);
            DirectivesManager kept = Example.Wrapper(reopened, "ClassLibrary/Seasons.xml").DirectivesManager;
            Assert.Equal(Storage.SolutionAdditionalFile, kept.LoaderType);
            Assert.Equal(ExecutionTrigger.Build, kept.Directives.ExecutionTrigger);
            Assert.False(kept.Directives.IsEnabled);
            Assert.Equal(ItemChoiceType.ProjectPath, kept.Directives.AttachedRenderers.Single().ItemElementName);
            ProjectItem added = Example.Wrapper(reopened, "ClassLibrary/More.xml");
            Assert.Equal(Storage.ProjectFile, added.DirectivesManager.LoaderType);
            Assert.Equal(ExecutionTrigger.CustomTool, added.DirectivesManager.Directives.ExecutionTrigger);
            Assert.True(added.DirectivesManager.Directives.IsEnabled);
            // The new item's trigger is CustomTool, and it carries the RgenRenderer custom tool.
            Assert.Equal("RgenRenderer", added.CustomTool);
            Assert.Contains("    // Winter", Text(reopened, "ClassLibrary/More.Designer.cs"));
        }

        [Fact]
        public void RenderersAreCheckedForTheirClassPropertiesAndExtensions()
        {
            Ide ide = Generated();
            // Seasons.xml already has one renderer attached in the example, so the model starts
            // with exactly one row.
            var model = new AttachRenderersModel(ide.Dte, new List<ProjectItem> { Example.Wrapper(ide, "ClassLibrary/Seasons.xml") });
            // The tutorial's renderer, its project given by path under ProjectName, and a built-in one.
            ChooseRendererModel seasons = model.Renderers.Single();
            Assert.True(seasons.IsValid, seasons.ValidationMessage);
            // A built-in renderer from the package's own assembly, reached through the
            // $(ReegeneratorDir) macro; as the second row it needs its own extension.
            ChooseRendererModel css = Row(model, typeof(Jalrovel.Reegenerator.Generators.Web.MinifyCss).FullName, @"$(ReegeneratorDir)\Jalrovel.Reegenerator.dll", ItemChoiceType.AssemblyPath, ".min.css");
            model.Renderers.Add(css);
            Assert.True(css.IsValid, css.ValidationMessage);
            // Validated alone without being added, so it cannot affect the other rows; its single
            // error is the missing class.
            ChooseRendererModel missing = Row(model, "RenderersLibrary.Missing", SeasonsProject, ItemChoiceType.ProjectName, ".txt");
            Assert.False(missing.IsValid);
            Assert.Equal(new[] { "Renderer class cannot be found" }, missing.ValidationErrors);

            // Loaded from this test assembly's file by path, which is where PrefixRenderer lives.
            ChooseRendererModel prefixed = Row(model, typeof(PrefixRenderer).FullName, typeof(PrefixRenderer).Assembly.Location, ItemChoiceType.AssemblyPath, ".txt");
            model.Renderers.Add(prefixed);
            Assert.False(model.IsValid);
            // The model's message names the row by its one-based position (third row) and the
            // class's full name; only Prefix lacks a value.
            Assert.Equal("3. Reegenerator.Tests.PrefixRenderer: Prefix must be specified", model.ValidationMessage);
            // PrefixRenderer has one settable property, so Properties holds a single entry for
            // Prefix.
            prefixed.Properties.Single().Value = "// ";
            Assert.True(model.IsValid, model.ValidationMessage);

            // Each extension paired with the only error it should give: blank counts as missing,
            // the first renderer's default Designer.cs extension is matched without regard to
            // case, .XML would give a file named like Seasons.xml itself, and min.css clashes with
            // the css row's .min.css even without its leading dot.
            var extensions = new Dictionary<string, string>
            {
                { " ", "Extension must be specified for all renderers except the first one" },
                { "designer.CS", "Extension is same as first renderer's default extension for Seasons.xml" },
                { ".XML", "Extension would result in a generated file with the same name as Seasons.xml" },
                { "min.css", "Duplicated extension" },
            };
            // Tried one at a time on the same row; the loop ends with prefixed holding min.css, a
            // duplicate of the css row.
            foreach (var extension in extensions)
            {
                prefixed.Extension = extension.Key;
                Assert.False(model.IsValid, extension.Key);
                Assert.Equal(new[] { extension.Value }, prefixed.ValidationErrors);
            }
            // Only the later of two duplicates is reported.
            Assert.True(css.IsValid);
            // Moves prefixed from third to second place, ahead of css: css becomes the later
            // duplicate, so the error moves onto it.
            model.Renderers.Move(2, 1);
            Assert.True(prefixed.IsValid);
            Assert.Equal(new[] { "Duplicated extension" }, css.ValidationErrors);
        }

        [Fact]
        public void TheManagerActsOnTheCheckedFiles()
        {
            Ide ide = Generated();
            // Two unattached copies, to be checked for Attach and Detach later.
            AddXml(ide, "More.xml");
            AddXml(ide, "Other.xml");
            ItemModel selected = Example.Item(ide, "ClassLibrary/Seasons.xml");
            var manager = new RenderersManagerModel(ide.Dte);
            // The manager is loaded with the hierarchy path of one item, so only Seasons.xml
            // starts selected.
            manager.Load(new List<string> { Solution.GetHierarchyPath(ide.GetHierarchy(selected.Project), selected.Id) });
            Assert.Equal(new[] { "Seasons.xml" }, manager.SelectedProjectItems.Select(f => f.FullName));

            // Disable is offered because Seasons.xml starts enabled; after it runs Enable is
            // offered instead.
            Assert.True(manager.IsEnabledDisable);
            // The second argument is null for every action but Detach, where true removes the
            // generated file as well.
            manager.ExecuteAction(RenderersManagerModel.Action.Disable, null);
            Assert.Equal(RenderersManagerModel.State.ManageFinished, manager.CurrentState);
            Assert.False(Example.Wrapper(ide, "ClassLibrary/Seasons.xml").DirectivesManager.Directives.IsEnabled);
            // Goes back from the finished state so that the next action can run.
            manager.ManageExecutingAction_Back();
            Assert.True(manager.IsEnabledEnable);
            manager.ExecuteAction(RenderersManagerModel.Action.Enable, null);
            Assert.True(Example.Wrapper(ide, "ClassLibrary/Seasons.xml").DirectivesManager.Directives.IsEnabled);
            manager.ManageExecutingAction_Back();

            // All files shown: the checked ones are acted on, not the highlighted one.
            manager.AttachedOnly = false;
            // The solution has one root hierarchy; Files flattens its projects' items.
            List<TreeViewProjectItemModel> files = Files(manager.RootItems.OfType<TreeViewHierarchyModel>().Single()).ToList();
            files.Single(f => f.FullName == "Seasons.xml").IsChecked = false;
            // Class1.cs is highlighted but unchecked, and is missing from SelectedProjectItems.
            files.Single(f => f.FullName == "Class1.cs").IsSelected = true;
            files.Single(f => f.FullName == "More.xml").IsChecked = true;
            files.Single(f => f.FullName == "Other.xml").IsChecked = true;
            Assert.Equal(new[] { "More.xml", "Other.xml" }, manager.SelectedProjectItems.Select(f => f.FullName));
            // Renderers added to the manager's own attach model are the ones the Attach action
            // attaches.
            manager.AttachRenderersModel.Renderers.Add(Row(manager.AttachRenderersModel, "RenderersLibrary.Seasons", SeasonsProject, ItemChoiceType.ProjectPath, null));
            Assert.True(manager.IsEnabledAttach);
            manager.ExecuteAction(RenderersManagerModel.Action.Attach, null);
            // Both checked files, More.xml and Other.xml, succeed.
            Assert.Equal(2, manager.SuccessCount);
            Assert.Contains("    // Winter", Text(ide, "ClassLibrary/More.Designer.cs"));
            manager.ManageExecutingAction_Back();

            Assert.True(manager.IsEnabledDetach);
            // With true the Designer file of each checked item goes too: Other.xml loses its
            // directives and Other.Designer.cs is deleted.
            manager.ExecuteAction(RenderersManagerModel.Action.Detach, true);
            Assert.Null(Example.Wrapper(ide, "ClassLibrary/Other.xml").DirectivesManager.Directives);
            Assert.False(File.Exists(Path.Combine(ide.Model.Directory, "ClassLibrary", "Other.Designer.cs")));

            manager.SelectedTabIndex = 1;
            manager.AttachedOnly = true;
            files.Single(f => f.FullName == "Seasons.xml").IsChecked = true;
            // Deleted first so that its reappearance proves the Run action regenerated it.
            File.Delete(Path.Combine(ide.Model.Directory, "ClassLibrary", "Seasons.Designer.cs"));
            Assert.True(manager.IsEnabledRun);
            manager.ExecuteAction(RenderersManagerModel.Action.Run, null);
            Assert.Equal(RenderersManagerModel.State.RunFinished, manager.CurrentState);
            // Only Seasons.xml is attached and checked now, so one success.
            Assert.Equal(1, manager.SuccessCount);
            Assert.Contains("    // Winter", Text(ide, "ClassLibrary/Seasons.Designer.cs"));
        }

        [Fact]
        public void AFailedLoadStaysShownWhenTheTabOrTheFilterChanges()
        {
            // A Visual Studio that gives no solution: the tree cannot be loaded.
            var manager = new RenderersManagerModel(ComProxy.Create<EnvDTE.DTE>(new object()));
            // No paths are passed, and the DTE gives no solution, so loading fails.
            manager.Load(null);
            Assert.Equal(RenderersManagerModel.State.LoadingError, manager.CurrentState);
            // The failure is shown as a single string root item in place of a tree.
            string error = Assert.IsType<string>(manager.RootItems.Single());

            // Neither a tab change nor a filter change reloads: the same error string stays the
            // only root.
            manager.SelectedTabIndex = 1;
            manager.AttachedOnly = false;
            Assert.Equal(error, manager.RootItems.Single());
            Assert.Empty(manager.SelectedProjectItems);
        }

        [Fact]
        public void TheRenderersTreeHoldsEachRendererUnderItsNamespace()
        {
            // This assembly's renderers lie under Reegenerator.Tests and in no namespace.
            var assembly = new TreeViewAssembly(null, typeof(PrefixRenderer).Assembly.Location, null);
            // Load reads the renderer classes of the assembly file given by path.
            assembly.Load();

            List<TreeViewRenderer> renderers = Renderers(assembly.Children).ToList();
            // Sorted by name because the tree's order is not checked; GlobalRenderer has no
            // namespace, so its full name is its bare name.
            Assert.Equal(new[] { "GlobalRenderer", typeof(PrefixRenderer).FullName }, renderers.Select(r => r.FullName).OrderBy(n => n));
            Assert.All(renderers, r => Assert.Equal(r.TypeInfo.FullName, r.FullName));
        }

        private static IEnumerable<TreeViewRenderer> Renderers(IEnumerable<object> nodes)
        {
            // Depth-first walk: renderer nodes at this level, then those under each namespace
            // node; other node kinds are skipped.
            return nodes.OfType<TreeViewRenderer>().Concat(nodes.OfType<TreeViewNamespace>().SelectMany(n => Renderers(n.Children)));
        }

        private static IEnumerable<TreeViewProjectItemModel> Files(TreeViewHierarchyModel node)
        {
            // Items of this hierarchy first, then those of each sub-hierarchy, recursively.
            return node.ProjectItems.Concat(node.SubHierarchies.SelectMany(Files));
        }
    }
}

/// <summary> A renderer in no namespace, beside the test assembly's others. </summary>
public class GlobalRenderer : Jalrovel.Reegenerator.Generators.CodeRenderer
{
    /// <summary>
    /// Writes nothing; it exists so the assembly holds a renderer outside any namespace.
    /// </summary>
    public override Jalrovel.Reegenerator.Generators.RenderResults Render()
    {
        return GetResults();
    }
}
