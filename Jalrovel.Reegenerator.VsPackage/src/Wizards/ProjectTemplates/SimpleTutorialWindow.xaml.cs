/*
 * A WPF wizard window that builds a tutorial solution step by step as the user moves between
 * pages. Each page change runs at most one step: save and reload the solution, create a class
 * library, create a renderers library, add an XML file, add an .rgt template with its code-behind,
 * and finally attach the renderer to the XML file. Fields hold the objects each step creates. Null
 * checks on them stop a step from repeating and require that the earlier steps have succeeded.
 * Three pages play embedded videos. Helper methods open created items and select them in Solution
 * Explorer through a recursive tree search.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Forms;
using EnvDTE80;
using Jalrovel.Reegenerator.Generators;
using Jalrovel.Reegenerator.VsPackage.UI;
using Jalrovel.Reegenerator.Wrappers;
using MessageBox = System.Windows.MessageBox;
using VSLangProj80;
using WMPLib;

namespace Jalrovel.Reegenerator.VsPackage.Wizards.ProjectTemplates
{
    /// <summary>
    /// Interaction logic for SimpleTutorialWindow.xaml
    /// </summary>
    internal partial class SimpleTutorialWindow : WpfFormBase
    {
        /// <summary>
        /// Each name is used as the project name, as its folder under the solution directory, and
        /// later as the name to look the project up by. RenderersLibraryProjectName also appears in
        /// the attach data's class name and project path.
        /// </summary>
        private const string ClassLibraryProjectName = "ClassLibrary";
        private const string RenderersLibraryProjectName = "RenderersLibrary";

        private readonly EnvDTE.DTE dte;
        private readonly string solutionPath;

        /// <summary>
        /// These stay null until their step creates them. Later steps test them to decide whether
        /// they may run.
        /// </summary>
        private Project classLibrary;
        private Project renderersLibrary;
        private ProjectItem xmlFile;
        private ProjectItem xmlDesignerFile;
        private ProjectItem rgtFile;
        private ProjectItem rgtCodeBehindFile;

        public SimpleTutorialWindow(EnvDTE.DTE dte, string solutionPath)
        {
            this.dte = dte;
            this.solutionPath = solutionPath;
            this.InitializeComponent();

            // The players are configured once here. Their URLs are set lazily the first time each
            // video page is shown.
            this.InitMediaPlayer(this.mpRendererLibraryWatchPage);
            this.InitMediaPlayer(this.mpRenderersLibraryRendererWatchPage);
            this.InitMediaPlayer(this.mpAttachWatchPage);
        }

        private void InitMediaPlayer(AxWMPLib.AxWindowsMediaPlayer player)
        {
            // Turns looping off and scales the video to the control's size.
            player.settings.setMode("loop", false);
            player.stretchToFit = true;
            player.enableContextMenu = true;
        }

        /// <summary>
        /// Runs on every page change. The three video blocks play the player for the current page
        /// and pause the other two. After that, an else-if chain picks at most one setup step for
        /// the current page. Any exception from a step is shown to the user instead of propagating.
        /// </summary>
        private void Wizard_PageChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                var wzrd = sender as Xceed.Wpf.Toolkit.Wizard;
                // Without a Solution2, which is needed for the template lookups, the handler does
                // nothing.
                var solution = dte.Solution as Solution2;

                if (wzrd != null && solution != null)
                {
                    if (this.wizard.CurrentPage == this.RendererLibraryWatchPage)
                    {
                        // The URL is assigned only on the first visit. Later visits call play() on
                        // a paused player, so the video continues instead of restarting.
                        if (String.IsNullOrEmpty(this.mpRendererLibraryWatchPage.URL))
                        {
                            this.mpRendererLibraryWatchPage.URL = "http://www.tutorials.example/files/videos/SimpleTutorial/Create Renderer Library.mp4";
                        }

                        this.mpRendererLibraryWatchPage.Ctlcontrols.play();
                    }
                    else
                    {
                        this.mpRendererLibraryWatchPage.Ctlcontrols.pause();
                    }

                    if (this.wizard.CurrentPage == this.RenderersLibraryRendererWatchPage)
                    {
                        if (String.IsNullOrEmpty(this.mpRenderersLibraryRendererWatchPage.URL))
                        {
                            this.mpRenderersLibraryRendererWatchPage.URL = "http://www.tutorials.example/files/videos/SimpleTutorial/Create Renderer.mp4";
                        }

                        this.mpRenderersLibraryRendererWatchPage.Ctlcontrols.play();
                    }
                    else
                    {
                        this.mpRenderersLibraryRendererWatchPage.Ctlcontrols.pause();
                    }

                    if (this.wizard.CurrentPage == this.AttachWatchPage)
                    {
                        if (String.IsNullOrEmpty(this.mpAttachWatchPage.URL))
                        {
                            this.mpAttachWatchPage.URL = "http://www.tutorials.example/files/videos/SimpleTutorial/Attach Renderer.mp4";
                        }

                        this.mpAttachWatchPage.Ctlcontrols.play();
                    }
                    else
                    {
                        this.mpAttachWatchPage.Ctlcontrols.pause();
                    }

                    if (wzrd.CurrentPage == this.SolutionPage)
                    {
                        // Rename the solution and reload it so that the new solution name is correctly refreshed in the solution explorer.
                        solution.SaveAs(this.solutionPath);
                        // Close(false) does not save again because SaveAs has just written the
                        // solution.
                        solution.Close(false);
                        solution.Open(this.solutionPath);
                    }
                    else if (wzrd.CurrentPage == this.ClassLibraryPage && this.classLibrary == null)
                    {
                        // Create Class Library project
                        var templatesFolder = Path.GetDirectoryName(this.solutionPath);

                        var templatePath = "ClassLibrary.zip";
                        // For example, a DTE version "15.0" has major 15, which is greater than
                        // 14, so "csClassLibrary.vstemplate" is used. "14.0" keeps
                        // "ClassLibrary.zip".
                        if (new Version(dte.Version).Major > 14)
                        {
                            templatePath = "csClassLibrary.vstemplate";
                        }

                        var csClassLibrary = solution.GetProjectTemplate(templatePath, "CSharp");
                        var newProjectName = Path.Combine(templatesFolder, ClassLibraryProjectName);

                        // The final argument false adds the project to the open solution rather
                        // than replacing the solution.
                        dte.Solution.AddFromTemplate(csClassLibrary, newProjectName, ClassLibraryProjectName, false);

                        // The new project is found by searching the solution's projects for a
                        // fixed project Kind and the expected name. If nothing matches, the field
                        // stays null and the Save call below throws. The outer catch then reports
                        // the error, and the step can run again on a later visit to this page.
                        this.classLibrary = Solution.GetSolutionProjects(dte.Solution)
                            .Where(p => p.Value.DteObject.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" && p.Value.Name == ClassLibraryProjectName)
                            .Select(p => p.Value)
                            .FirstOrDefault();

                        HighlightInSolutionExplorer(this.classLibrary, true);
                        // The project is saved, then the solution is saved to solutionPath so that
                        // it records the new project.
                        this.classLibrary.DteObject.Save("");
                        solution.SaveAs(this.solutionPath);
                    }
                    else if (wzrd.CurrentPage == this.RendererLibraryPage && this.renderersLibrary == null)
                    {
                        // Create Renderer Library project
                        this.CloseAllDocuments();

                        var projects = Path.GetDirectoryName(this.solutionPath);
                        var rendererLibrary = solution.GetProjectTemplate("RenderersLibrary.vstemplate", "CSharp");
                        // The project folder sits next to the solution file, like the class
                        // library.
                        var renderersLibraryProjectName = Path.Combine(projects, RenderersLibraryProjectName);

                        dte.Solution.AddFromTemplate(rendererLibrary, renderersLibraryProjectName, RenderersLibraryProjectName, false);

                        this.renderersLibrary = Solution.GetSolutionProjects(dte.Solution)
                            .Where(p => p.Value.DteObject.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" && p.Value.Name == RenderersLibraryProjectName)
                            .Select(p => p.Value)
                            .FirstOrDefault();

                        HighlightInSolutionExplorer(this.renderersLibrary, true);
                        this.renderersLibrary.DteObject.Save("");
                        solution.SaveAs(this.solutionPath);
                    }
                    else if (wzrd.CurrentPage == this.ClassLibraryXmlFilePage && this.classLibrary != null && this.xmlFile == null)
                    {
                        // Create XML File for the Class Library
                        this.CloseAllDocuments();

                        var csItemTemplate = solution.GetProjectItemTemplate("XMLFile.vstemplate", "CSharp");
                        this.classLibrary.DteObject.ProjectItems.AddFromTemplate(csItemTemplate, "Seasons.xml");
                        this.classLibrary.DteObject.Save("");

                        // The created item is found again by path, using the project's FullPath as
                        // its folder. ProjectItem.FromPath may return null, and the content step
                        // below checks for that.
                        this.xmlFile = ProjectItem.FromPath(dte.Solution, Path.Combine(this.classLibrary.FullPath, "Seasons.xml"), false);
                        HighlightInSolutionExplorer(this.xmlFile, false);

                        if (this.xmlFile != null)
                        {
                            // Replaces the template's default content with a Seasons root that
                            // holds four Season elements. Each element has a Name attribute that
                            // the renderer's code-behind reads.
                            this.xmlFile.SetCurrentContent("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n<Seasons>\r\n    <Season Name=\"Spring\" />\r\n    <Season Name=\"Summer\" />\r\n    <Season Name=\"Autumn\" />\r\n    <Season Name=\"Winter\" />\r\n</Seasons>");
                            this.xmlFile.Save();
                        }

                        this.classLibrary.DteObject.Save("");
                    }
                    else if (wzrd.CurrentPage == this.RenderersLibraryRendererPage && this.renderersLibrary != null && this.rgtFile == null)
                    {
                        // Create RGT file to generate models
                        var rgtTemplate = solution.GetProjectItemTemplate("Template.vstemplate", "CSharp");
                        this.renderersLibrary.DteObject.ProjectItems.AddFromTemplate(rgtTemplate, "Seasons.rgt");
                        this.renderersLibrary.DteObject.Save("");

                        // Create codebehind file for the RGT file
                        this.rgtCodeBehindFile = ProjectItem.FromPath(dte.Solution, Path.Combine(this.renderersLibrary.FullPath, "Seasons.rgt.cs"), false);
                        HighlightInSolutionExplorer(this.rgtCodeBehindFile, false);

                        if (this.rgtCodeBehindFile != null)
                        {
                            // The partial class Seasons must match ClassName="Seasons" in the .rgt
                            // text below. RenderProjectItem loads the attached item's XML and
                            // calls RenderItem once for each /Seasons/Season/@Name value.
                            // RenderItem is a method declared in the template.
                            this.rgtCodeBehindFile.SetCurrentContent("namespace RenderersLibrary\r\n{\r\n    using System;\r\n    using System.Xml;\r\n\r\n    public partial class Seasons\r\n    {\r\n        private void RenderProjectItem()\r\n        {\r\n            var xmlDocument = new XmlDocument();\r\n            xmlDocument.LoadXml(base.ProjectItem.GetCurrentContentAsString());\r\n\r\n            foreach (XmlAttribute attr in xmlDocument.SelectNodes(\"/Seasons/Season/@Name\"))\r\n            {\r\n                this.RenderItem(attr.Value);\r\n            }\r\n        }\r\n    }\r\n}");
                            this.rgtCodeBehindFile.Save();
                        }

                        // Save rendering logic in RGT file
                        this.rgtFile = ProjectItem.FromPath(dte.Solution, Path.Combine(this.renderersLibrary.FullPath, "Seasons.rgt"), false);
                        HighlightInSolutionExplorer(this.rgtFile, true);

                        if (this.rgtFile != null)
                        {
                            // This template text calls RenderProjectItem from the code-behind. It
                            // declares RenderItem(string item), which writes one comment line per
                            // season.
                            this.rgtFile.SetCurrentContent("<%@ Template Language=\"C#\"\r\n             ClassName=\"Seasons\"\r\n             DisplayName=\"Seasons\"\r\n             Description=\"Seasons\" %>\r\n<%@ Import Namespace=\"System\" %>\r\n<%@ Import Namespace=\"System.Linq\" %>\r\n<%@ Import Namespace=\"System.Collections.Generic\" %>\r\n\r\n// -------------------------------------------------------\r\n// Automatically generated with Jalrovel's Reegenerator\r\n// Generator: Seasons\r\n// Generation date: <%= System.DateTime.Now.ToString(\"yyyy-MM-dd hh:mm\") %>\r\n// Generated by: <%= System.Security.Principal.WindowsIdentity.GetCurrent().Name %>\r\n// -------------------------------------------------------\r\n\r\n<% RenderProjectItem(); %>\r\n\r\n<%@ Method Name=\"RenderItem\" %>\r\n<%@ Parameter Name=\"item\" Type=\"string\" %>\r\n    // <%= item %>\r\n<%/ Method %>");
                            this.rgtFile.Save();
                        }

                        this.renderersLibrary.DteObject.Save("");
                    }
                    else if (wzrd.CurrentPage == this.AttachPage && this.xmlFile != null && this.rgtFile != null && this.xmlDesignerFile == null)
                    {
                        // The attach data points the XML file at the class
                        // "RenderersLibrary.Seasons", with the project given as
                        // "$(SolutionDir)\RenderersLibrary\RenderersLibrary.csproj" and marked as
                        // a project name. The execution trigger is set to Reegenerate.
                        var attachData = new RgenAttachInfo
                        {
                            ExecutionTrigger = ExecutionTrigger.Reegenerate,
                            AttachedRenderers = new List<RgenAttachedRenderer>
                            {
                                new RgenAttachedRenderer
                                {
                                    ClassName = String.Format("{0}.Seasons", RenderersLibraryProjectName),
                                    Item = String.Format("$(SolutionDir)\\{0}\\{0}.csproj", RenderersLibraryProjectName),
                                    ItemElementName = ItemChoiceType.ProjectName,
                                }
                            }
                        };

                        var xmlfileW = this.xmlFile.DirectivesManager;
                        // The storage type is set before Attach, so the attach data is written to
                        // the project file. That is why the class library is saved right after.
                        xmlfileW.LoaderType = Generators.Renderer.DirectivesManager.EDirectivesStorageType.ProjectFile;
                        xmlfileW.Attach(attachData);

                        this.classLibrary.DteObject.Save("");

                        // The item is looked up by the name "Seasons.Designer.cs" in the class
                        // library folder. If it is not found, the highlight call ignores the null.
                        this.xmlDesignerFile = ProjectItem.FromPath(dte.Solution, Path.Combine(this.classLibrary.FullPath, "Seasons.Designer.cs"), false);
                        HighlightInSolutionExplorer(this.xmlDesignerFile, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // MessageBoxImage.Hand shows the error icon. The wizard stays open, so the user
                // can revisit the page and retry the step.
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Selects the project's node in Solution Explorer and can expand it. Any failure is
        /// swallowed, so a highlighting problem never aborts a setup step.
        /// </summary>
        private void HighlightInSolutionExplorer(Project project, bool expandChildren = false)
        {
            try
            {
                if (project != null)
                {
                    var fileUI = this.FindInSolutionExplorer(project.Solution.DTE, project.DteObject);
                    if (fileUI != null)
                    {
                        fileUI.Select(EnvDTE.vsUISelectionType.vsUISelectionTypeSelect);

                        if (expandChildren)
                        {
                         fileUI.UIHierarchyItems.Expanded = true;   
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private void HighlightInSolutionExplorer(ProjectItem projectItem, bool expandChildren = false)
        {
            try
            {
                if (projectItem != null)
                {
                    // The item is opened in the code view and its window activated before its tree
                    // node is selected. This applies to files that have a code view.
                    var window = projectItem.DteObject.Open(EnvDTE.Constants.vsViewKindCode);
                    if (window != null)
                    {
                        window.Activate();
                    }

                    var fileUI = this.FindInSolutionExplorer(projectItem.Solution.DTE, projectItem.DteObject);
                    if (fileUI != null)
                    {
                        fileUI.Select(EnvDTE.vsUISelectionType.vsUISelectionTypeSelect);

                        if (expandChildren)
                        {
                            fileUI.UIHierarchyItems.Expanded = true;   
                        }
                    }
                }
            }
            catch
            {
            }
        }

        private EnvDTE.UIHierarchyItem FindInSolutionExplorer(EnvDTE.DTE dte, object item)
        {
            // The Solution Explorer window is reached through DTE2.ToolWindows. Without a DTE2, no
            // node is found.
            var dte2 = dte as DTE2;
            if (dte2 == null)
            {
                return null;
            }

            return this.FindInSolutionExplorer(dte2.ToolWindows.SolutionExplorer.UIHierarchyItems, item);
        }

        /// <summary>
        /// A depth-first search of the Solution Explorer tree. Each node's Object is compared with
        /// item by reference using ==. The first match wins, and null comes back when nothing
        /// matches or either argument is null.
        /// </summary>
        private EnvDTE.UIHierarchyItem FindInSolutionExplorer(EnvDTE.UIHierarchyItems seItems, object item)
        {
            if (seItems != null && item != null)
            {
                foreach (EnvDTE.UIHierarchyItem innerItem in seItems.OfType<EnvDTE.UIHierarchyItem>())
                {
                    if (innerItem.Object == item)
                    {
                        return innerItem;
                    }

                    var correctItem = this.FindInSolutionExplorer(innerItem.UIHierarchyItems, item);
                    if (correctItem != null)
                    {
                        return correctItem;
                    }
                }
            }

            return null;
        }

        private void CloseAllDocuments()
        {
            try
            {
                // Runs the IDE command that closes every open editor. Errors, such as the command
                // being unavailable, are ignored.
                this.dte.ExecuteCommand("Window.CloseAllDocuments", string.Empty);
            }
            catch
            {
            }
        }

        #region Video Tutorial

        private void Watch_RendererLibraryCreation_Click(object sender, RoutedEventArgs e)
        {
            // Moves the wizard to the embedded video page for this step.
            this.wizard.CurrentPage = this.RendererLibraryWatchPage;
        }

        private void WatchInBrowser_RendererLibraryCreation_Click(object sender, RoutedEventArgs e)
        {
            // Opens the same tutorial video outside the IDE, through the system's default handler
            // for the URL.
            Process.Start("https://www.youtube.com/watch?v=dwCv7x-ME3M");
        }

        private void Watch_RenderersLibraryRendererPage_Click(object sender, RoutedEventArgs e)
        {
            this.wizard.CurrentPage = this.RenderersLibraryRendererWatchPage;
        }

        private void WatchInBrowser_RenderersLibraryRendererPage_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.youtube.com/watch?v=35mdpjyyzqE");
        }

        private void Watch_AttachPage_Click(object sender, RoutedEventArgs e)
        {
            this.wizard.CurrentPage = this.AttachWatchPage;
        }

        private void WatchInBrowser_AttachPage_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.youtube.com/watch?v=rZDQzWHGcHA");
        }

        #endregion
    }
}
