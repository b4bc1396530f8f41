/*
 * Integration tests for the solution wrappers, each run against a sample solution opened through
 * Example.Open. They cover four areas: path compression into macros or relative paths, project
 * lookup, project file properties that survive a reopen, and builds. A final test checks a
 * hierarchy traversal whose reported paths must match GetHierarchyPath. Every test begins from a
 * freshly opened example, and the persistence test reopens it to prove that values reached the
 * project file.
 */
namespace Reegenerator.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Jalrovel.Reegenerator.Wrappers;
    using Microsoft.VisualStudio.Shell.Interop;
    using VisualStudio;
    using Xunit;

    public class WrappersTests
    {
        [Fact]
        public void PathsCompressToMacrosOrRelativePathsAndExpandBack()
        {
            // All paths below are built from the opened solution's directory, so the expected
            // strings stay independent of where the sample lives on disk.
            Ide ide = Example.Open();
            EnvDTE.Solution solution = ide.Dte.Solution;
            string solutionDir = Solution.SolutionDir(solution);
            string reegeneratorDll = Path.Combine(Jalrovel.Reegenerator.Constants.ReegeneratorDir, "Jalrovel.Reegenerator.dll");
            string project = Path.Combine(solutionDir, "RenderersLibrary", "RenderersLibrary.csproj");
            string itemDir = Path.Combine(solutionDir, "ClassLibrary");
            var macros = new Dictionary<string, string> { { "Libs", Path.Combine(solutionDir, "libs") } };

            // A path under ReegeneratorDir compresses to that macro rather than to a relative
            // path, even though an item directory is given.
            Assert.Equal(@"$(ReegeneratorDir)\Jalrovel.Reegenerator.dll", Solution.CompressPath(itemDir, reegeneratorDll, null, solution));
            // Without a matching macro, the path is made relative to itemDir, so the result climbs
            // one level out of ClassLibrary.
            Assert.Equal(@"..\RenderersLibrary\RenderersLibrary.csproj", Solution.CompressPath(itemDir, project, null, solution));
            // A null item directory makes the path relative to the solution directory instead,
            // which leaves no leading "..".
            Assert.Equal(@"RenderersLibrary\RenderersLibrary.csproj", Solution.CompressPath(null, project, null, solution));
            // Entries in the caller's macro dictionary are used as well; a.dll under the libs
            // folder becomes $(Libs)\a.dll.
            Assert.Equal(@"$(Libs)\a.dll", Solution.CompressPath(itemDir, Path.Combine(solutionDir, "libs", "a.dll"), macros, solution));
            foreach (string path in new[] { reegeneratorDll, project, Path.Combine(solutionDir, "libs", "a.dll") })
            {
                // Round trip check: expanding a compressed path with the same itemDir and macros
                // must return the exact original full path.
                Assert.Equal(path, Solution.ExpandPath(itemDir, Solution.CompressPath(itemDir, path, macros, solution), macros, solution));
            }
            Assert.Equal(project, Solution.ExpandPath(itemDir, @"$(SolutionDir)\RenderersLibrary\RenderersLibrary.csproj", null, solution));
            // A macro that is neither built in nor in the dictionary is rejected rather than left
            // unexpanded.
            Assert.Throws<ArgumentException>(() => Solution.ExpandPath(itemDir, @"$(Unknown)\a.dll", null, solution));
        }

        [Fact]
        public void ProjectsAreKeyedByUniqueNameAndFoundByNameOrPath()
        {
            Ide ide = Example.Open();
            Dictionary<string, Project> projects = Solution.GetSolutionProjects(ide.Dte.Solution);

            // Keys are the solution-relative unique names, and the assertion also fixes their
            // order.
            Assert.Equal(new[] { @"ClassLibrary\ClassLibrary.csproj", @"RenderersLibrary\RenderersLibrary.csproj" }, projects.Keys);
            // The lowercase folder name still finds the project, so the lookup ignores case.
            Project byName = Project.FromUniqueName(ide.Dte.Solution, @"classlibrary\ClassLibrary.csproj");
            Assert.Same(projects[@"ClassLibrary\ClassLibrary.csproj"].DteObject, byName.DteObject);
            // A $(SolutionDir) form of the same path resolves to the very same DTE object.
            Assert.Same(byName.DteObject, Project.FromUniqueName(ide.Dte.Solution, @"$(SolutionDir)\ClassLibrary\ClassLibrary.csproj").DteObject);
            Assert.Throws<ArgumentException>(() => Project.FromUniqueName(ide.Dte.Solution, "Missing"));
        }

        [Fact]
        public void CustomPropertiesAndPostBuildEventAreKeptInTheProjectFile()
        {
            Ide ide = Example.Open();
            Project project = Project.FromUniqueName(ide.Dte.Solution, @"ClassLibrary\ClassLibrary.csproj");
            ProjectItem item = ProjectItem.FromPath(ide.Dte.Solution, Path.Combine(project.FullPath, "Seasons.xml"));

            project.CustomProperties.Add("RgenProjectType", "Business");
            project.PostBuildEvent = "copy $(TargetPath) x";
            item.CustomProperties["LastGenOutput"] = "Seasons.Designer.cs";
            // CustomProperties behaves like a dictionary here, so adding a duplicate key throws
            // instead of overwriting.
            Assert.Throws<ArgumentException>(() => project.CustomProperties.Add("RgenProjectType", "Other"));

            // Reopening proves the three values were written to the project file and not only held
            // in memory.
            Ide reopened = Example.Reopen(ide);
            Project again = Project.FromUniqueName(reopened.Dte.Solution, @"ClassLibrary\ClassLibrary.csproj");
            ProjectItem itemAgain = ProjectItem.FromPath(reopened.Dte.Solution, item.FullPath);
            Assert.Equal("Business", again.CustomProperties["RgenProjectType"]);
            Assert.Equal("copy $(TargetPath) x", again.PostBuildEvent);
            Assert.Equal("Seasons.Designer.cs", itemAgain.CustomProperties["LastGenOutput"]);
            Assert.False(itemAgain.CustomProperties.ContainsKey("Missing"));
            // An absent custom property throws KeyNotFoundException on the indexer, so callers
            // should test ContainsKey first.
            Assert.Throws<KeyNotFoundException>(() => itemAgain.CustomProperties["Missing"]);
        }

        [Fact]
        public void BuildGivesTheAssemblyOrReportsTheCompileError()
        {
            Ide ide = Example.Open();
            Project project = Project.FromUniqueName(ide.Dte.Solution, @"ClassLibrary\ClassLibrary.csproj");

            // Build returns the path of the produced assembly, whose name is then read back.
            string dll = project.Build();
            Assert.Equal("ClassLibrary", AssemblyName.GetAssemblyName(dll).Name);

            File.WriteAllText(Path.Combine(project.FullPath, "Class1.cs"), "namespace ClassLibrary { public class Class1 { int x = \"text\"; } }");
            // A failed build throws, and the message carries the file and line of the error.
            var error = Assert.Throws<InvalidOperationException>(() => project.Build());
            Assert.Contains("Class1.cs(1)", error.Message);
            // The same failure appears exactly once among the non-warning entries of the IDE's
            // error list.
            Assert.Single(ide.Errors.Where(e => !e.IsWarning));
        }

        [Fact]
        public void TraversalVisitsEveryNodeOnceWithItsHierarchyPath()
        {
            Ide ide = Example.Open();
            ProjectModel model = ide.Model.Projects[0];
            // Seasons.Designer.cs is added as a child of Seasons.xml, so the traversal has a
            // nested item to reach.
            model.AddFile(Path.Combine(model.Directory, "Seasons.Designer.cs"), model.AllItems.Single(i => i.Name == "Seasons.xml"));
            var visited = new List<string>();

            Solution.TraverseHierarchy(ide.Dte.Solution, (hierarchy, itemId, path, context) =>
            {
                object name;
                hierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_Name, out name);
                visited.Add(name + "=" + path);
                Assert.Equal(path, Solution.GetHierarchyPath(hierarchy, itemId));
                // Returning the context unchanged passes it on to the children of this node.
                return context;
            }, null, null, null);

            uint root = Microsoft.VisualStudio.VSConstants.VSITEMID_ROOT;
            ItemModel xml = model.AllItems.Single(i => i.Name == "Seasons.xml");
            // Expected visits are the solution root, plus one per project, plus every item in each
            // project.
            Assert.Equal(1 + ide.Model.Projects.Count + ide.Model.Projects.Sum(p => p.AllItems.Count()), visited.Count);
            Assert.Equal(visited.Count, visited.Distinct().Count());
            // A hierarchy path joins item ids with backslashes from the root down to the node.
            Assert.Contains(string.Format(@"Seasons.Designer.cs={0}\1\{1}\{2}", root, xml.Id, xml.Children[0].Id), visited);
            // Asking the project's own hierarchy for the nested item yields the same full path as
            // the traversal.
            string designerPath = Solution.GetHierarchyPath(ide.GetHierarchy(model), xml.Children[0].Id);
            Assert.Equal(string.Format(@"{0}\1\{1}\{2}", root, xml.Id, xml.Children[0].Id), designerPath);
        }
    }
}
