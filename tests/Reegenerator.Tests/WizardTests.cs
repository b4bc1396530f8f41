/*
 * Runs project and item templates through ide.Dte as Add New Project and Add New Item would.
 * DialogAnswers feeds the wizard dialog its picks and button presses in order. Each run is checked
 * three ways. First, the replacement keys it adds beyond those in ide.LastReplacements from the
 * run before. Second, the project file on disk: references, custom properties and post-build
 * events. Third, the files written. Roles describes each project kind a wizard can pick, which the
 * tests first create from the RenderersLibrary template.
 */
namespace Reegenerator.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Jalrovel.Reegenerator.Wrappers;
    using VisualStudio;
    using Xunit;

    /// <summary> The project and item template wizards, run as Visual Studio runs them, their WinForms dialogs answered under Xvfb. </summary>
    [Collection("WinForms dialogs")]
    public class WizardTests
    {
        /// <summary>
        /// MSBuild elements live in this namespace, so ProjectReferences must qualify
        /// ProjectReference and Name with it.
        /// </summary>
        private static readonly XNamespace Msbuild = "http://schemas.microsoft.com/developer/msbuild/2003";

        // The project each wizard id stands for: its picker, the RgenProjectType it has, the project's name.
        private static readonly Dictionary<string, string[]> Roles = new Dictionary<string, string[]>
        {
            { "generator", new[] { "_ppRenderers", "RenderersLibrary", "Generator" } },
            { "business", new[] { "_ppBusiness", "Business", "Business" } },
            { "webServiceImplementation", new[] { "_ppWebServiceImplementation", "WebServiceImplementation", "Services" } },
            { "databaseProvider", new[] { "_ppDatabase", "DatabaseProvider", "Database" } },
            { "webServicesSite", new[] { "_ppWebServicesSite", "WebServicesSite", "ServicesSite" } },
            { "webServiceProvider", new[] { "_ppWebServiceProvider", "WebServiceProvider", "ServiceProvider" } },
        };

        /// <summary>
        /// Keys that every project wizard run adds, whatever is picked.
        /// </summary>
        private static readonly string[] BaseWizardKeys = { "$ServiceModelReference$", "$CommentWCF$", "$RemoveStart$", "$RemoveEnd$" };

        [Theory]
        [InlineData("WebServiceImplementation", "generator business", "business", "")]
        [InlineData("WebServiceProvider", "generator business webServiceImplementation", "business", "")]
        [InlineData("WcfImplementation", "generator business", "business", "")]
        [InlineData("WebServicesSite", "business webServiceImplementation databaseProvider", "business webServiceImplementation", "databaseProvider")]
        [InlineData("UIWebSite", "business databaseProvider webServicesSite webServiceProvider", "business", "databaseProvider webServiceProvider")]
        public void WizardAddsThePickedProjectsReferencesAndPostBuildCopies(string wizard, string ids, string referenced, string providers)
        {
            Ide ide = Example.Open();
            string[] roles = ids.Split(' ');
            foreach (string role in roles)
            {
                // Each picked role gets a project made from the RenderersLibrary template, then
                // relabelled with that role's RgenProjectType.
                NewProject(ide, "RenderersLibrary", Roles[role][2]).CustomProperties["RgenProjectType"] = Roles[role][1];
            }
            // Keys already present from the last project creation; subtracting them leaves only
            // the wizard's own keys.
            string[] vsKeys = ide.LastReplacements.Keys.ToArray();

            // Answers are "picker=project" pairs and then Finish, for example
            // "_ppRenderers=Generator" for the generator role.
            Dictionary<string, string> replacements = Run(ide, wizard, "New", roles.Select(r => Roles[r][0] + "=" + Roles[r][2]).Concat(new[] { "Finish" }).ToArray());

            // Expected: the base keys plus five per role, from "$businessProject$" through
            // "$businessProjectNamespace$" for business.
            Assert.Equal(BaseWizardKeys.Concat(roles.SelectMany(ProjectKeys)).OrderBy(k => k), replacements.Keys.Except(vsKeys).OrderBy(k => k));
            foreach (string role in roles)
            {
                string name = Roles[role][2];
                // For the business role, named Business: "Business\Business.csproj", then name,
                // relative path and namespace all "Business", and the full folder under the
                // solution.
                Assert.Equal(name + @"\" + name + ".csproj", replacements["$" + role + "Project$"]);
                Assert.Equal(name, replacements["$" + role + "ProjectName$"]);
                Assert.Equal(Path.Combine(ide.Model.Directory, name), replacements["$" + role + "ProjectDirectory$"]);
                Assert.Equal(name, replacements["$" + role + "ProjectRelativePath$"]);
                Assert.Equal(name, replacements["$" + role + "ProjectNamespace$"]);
            }
            // Only the roles listed in referenced become ProjectReference entries, in that order.
            Assert.Equal(referenced.Split(' ').Select(r => Roles[r][2]), ProjectReferences(ide, "New"));
            Assert.Equal(wizard, Project(ide, "New").CustomProperties["RgenProjectType"]);
            foreach (string role in roles)
            {
                // Provider roles get a post-build copy of their output into New\Bin; every other
                // picked project must have an empty PostBuildEvent.
                string postBuild = providers.Split(' ').Contains(role) ? @"copy ""$(TargetPath)"" ""New\Bin""" : string.Empty;
                Assert.Equal(postBuild, Project(ide, Roles[role][2]).PostBuildEvent);
            }
            // With every "$(" MSBuild property opener removed, any '$' left would be a template
            // token that was never replaced.
            Assert.DoesNotContain("$", File.ReadAllText(Path.Combine(ide.Model.Directory, "New", "New.csproj")).Replace("$(", string.Empty));
        }

        [Fact]
        public void BusinessWizardWritesTheXmlNamespaceAndStripsTheMarkedBlocks()
        {
            Ide ide = Example.Open();
            NewProject(ide, "RenderersLibrary", "Generator");
            // Two keys the Business run also produces are added to the baseline so they drop out
            // of the comparison.
            string[] vsKeys = ide.LastReplacements.Keys.Concat(new[] { "$PostProcessedFiles$", "$LanguageComment$" }).ToArray();

            // Pick Generator, then Next to the following page, then Finish.
            Dictionary<string, string> replacements = Run(ide, "Business", "Business", "_ppGenerators=Generator", "Next", "Finish");

            Assert.Equal(BaseWizardKeys.Concat(ProjectKeys("generator")).Concat(new[] { "$xmlNamespaceRoot$" }).OrderBy(k => k), replacements.Keys.Except(vsKeys).OrderBy(k => k));
            Assert.Equal(@"Generator\Generator.csproj", replacements["$generatorProject$"]);
            // The root is "urn:", then the solution name, then the project name.
            Assert.Equal("urn:SimpleTutorial:Business", replacements["$xmlNamespaceRoot$"]);
            Project business = Project(ide, "Business");
            Assert.Equal("Business", business.CustomProperties["RgenProjectType"]);
            Assert.Equal("urn:SimpleTutorial:Business", business.CustomProperties["RgenXmlNamespaceRoot"]);
            // Picking a generator adds no project reference.
            Assert.Empty(ProjectReferences(ide, "Business"));
            string config = File.ReadAllText(Path.Combine(business.FullPath, "App.config"));
            Assert.Contains("value=\"urn:SimpleTutorial:Business\"", config);
            // The marked remove blocks and the serviceModel section must be stripped from
            // App.config.
            Assert.DoesNotContain("__Remove", config);
            Assert.DoesNotContain("system.serviceModel", config);
            // Entities.cs must begin with the $CommentWCF$ value placed before the ServiceModel
            // using line.
            Assert.StartsWith(replacements["$CommentWCF$"] + "using System.ServiceModel;", File.ReadAllText(Path.Combine(business.FullPath, "Entities.cs")));
        }

        [Theory]
        [InlineData("Business")]
        [InlineData("WebServiceImplementation")]
        [InlineData("WebServiceProvider")]
        [InlineData("WcfImplementation")]
        [InlineData("WebServicesSite")]
        [InlineData("UIWebSite")]
        public void CancelLeavesTheSolutionUnchanged(string wizard)
        {
            Ide ide = Example.Open();
            // Every file path with its contents, to compare after the cancelled run.
            Dictionary<string, string> before = Files(ide.Model.Directory);

            // Cancel makes the run throw ApplicationException; afterwards no file may differ and
            // no New project may exist.
            Assert.Throws<ApplicationException>(() => Run(ide, wizard, "New", "Cancel"));

            Assert.Equal(before, Files(ide.Model.Directory));
            Assert.Null(ide.Model.FindProject(@"New\New.csproj"));
        }

        [Fact]
        public void TemplateItemGivesTheRgtWithItsToolAndItsNestedCodeBehind()
        {
            Ide ide = Example.Open();
            Project library = NewProject(ide, "RenderersLibrary", "Library");
            Assert.True(library.IsReegeneratorProject);
            Assert.Equal("RenderersLibrary", library.CustomProperties["RgenProjectType"]);
            // Selecting the project first gives Add New Item its target.
            ide.Selection.Add(ide.Model.FindProject(library.UniqueName));

            ide.Dte.Solution.Item(library.Name).ProjectItems.AddFromTemplate(Ide.FindTemplate("ItemTemplates", "Template.vstemplate"), "Seasons.rgt");

            // In a C# project the VB namespace keys are replaced with empty strings.
            Assert.Equal(string.Empty, ide.LastReplacements["$VBNamespaceBegin$"]);
            Assert.Equal(string.Empty, ide.LastReplacements["$VBNamespaceEnd$"]);
            ProjectItem rgt = ProjectItem.FromPath(ide.Dte.Solution, Path.Combine(library.FullPath, "Seasons.rgt"), true);
            Assert.Equal("RgenTemplate", rgt.CustomTool);
            // Build action None: the .rgt is input to RgenTemplate, not compiled.
            Assert.Equal(VSLangProj.prjBuildAction.prjBuildActionNone, rgt.BuildAction);
            Assert.Contains("ClassName=\"Seasons\"", File.ReadAllText(rgt.FullPath));
            EnvDTE.ProjectItem codeBehind = rgt.DteObject.ProjectItems.Item("Seasons.rgt.cs");
            Assert.StartsWith("namespace Library", File.ReadAllText(ProjectItem.FromProjectItem(codeBehind).FullPath));
            Assert.Contains("public partial class Seasons", File.ReadAllText(ProjectItem.FromProjectItem(codeBehind).FullPath));
            // Reopening checks that DependentUpon was saved to the project file, not just held in
            // memory.
            Assert.Equal("Seasons.rgt", Example.Reopen(ide).Model.FindItem(Path.Combine(library.FullPath, "Seasons.rgt.cs")).GetMetadata("DependentUpon"));
        }

        /// <summary> Runs a project template as Add > New Project does; the answers go to the wizard's dialog: picks, then buttons. </summary>
        private static Dictionary<string, string> Run(Ide ide, string template, string name, params string[] answers)
        {
            // Error and Left are checked inside the using block: answering must not fail, and
            // every answer must be used.
            using (var user = new DialogAnswers(answers))
            {
                // Exclusive is false, so the project is added to the open solution rather than
                // replacing it.
                ide.Dte.Solution.AddFromTemplate(Ide.FindTemplate("ProjectTemplates", template + ".vstemplate"), Path.Combine(ide.Model.Directory, name), name, false);
                Assert.Null(user.Error);
                Assert.Equal(0, user.Left);
            }
            // The replacements of this run, read back after the template has finished.
            return ide.LastReplacements;
        }

        private static Project NewProject(Ide ide, string template, string name)
        {
            // No answers are given, so this template must finish without needing any dialog input.
            Run(ide, template, name);
            return Project(ide, name);
        }

        private static Project Project(Ide ide, string name)
        {
            // Run places each project in a folder of its own name, so the unique name is
            // "Name\Name.csproj".
            return Jalrovel.Reegenerator.Wrappers.Project.FromUniqueName(ide.Dte.Solution, name + @"\" + name + ".csproj");
        }

        private static IEnumerable<string> ProjectKeys(string id)
        {
            // The five per-role keys, such as "$generatorProjectDirectory$" for the id
            // "generator".
            return new[] { "Project", "ProjectName", "ProjectDirectory", "ProjectRelativePath", "ProjectNamespace" }.Select(k => "$" + id + k + "$");
        }

        private static IEnumerable<string> ProjectReferences(Ide ide, string name)
        {
            // Reads the project file's XML directly and yields each reference's Name element, in
            // file order.
            return XDocument.Load(Project(ide, name).FullName).Descendants(Msbuild + "ProjectReference").Select(r => (string)r.Element(Msbuild + "Name"));
        }

        private static Dictionary<string, string> Files(string folder)
        {
            // Maps each full path to its text; comparing two such maps checks names and contents
            // together.
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).ToDictionary(f => f, File.ReadAllText);
        }
    }
}
