/*
 * Wizard for a business project that asks for an XML namespace and a generator project, and passes
 * both into the template. It also notes the files listed in $PostProcessedFiles$. After generation
 * it records the namespace as a project property and strips every __RemoveStart__…__RemoveEnd__
 * block from those files. OnRunStarted must therefore run before ProjectFinishedGenerating,
 * because the namespace and file list are filled in only there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Jalrovel.Reegenerator.Wrappers;

namespace Jalrovel.BusinessCentric.Wizards.ProjectTemplates
{
    public class Business : BaseWizard
    {
        private string _xmlNamespace;
        
        public override bool OnRunStarted(Dictionary<string, string> replacementsDictionary)
        {
            if(!base.OnRunStarted(replacementsDictionary))
            {
                return false;
            }
            using BusinessWizardForm wizardForm = new BusinessWizardForm(DTE.Solution, replacementsDictionary["$safeprojectname$"]);
            // Cancelling the dialog returns false before any token is added or any file is queued.
            if(wizardForm.ShowDialog() != DialogResult.OK)
            {
                return false;
            }
            _xmlNamespace = wizardForm.XmlNamespace;
            replacementsDictionary.Add("$xmlNamespaceRoot$", _xmlNamespace);
            AddProjectToReplacementsDictionary(wizardForm.GeneratorProject, "generator", replacementsDictionary);
            string postProcessedFiles;
            if(replacementsDictionary.TryGetValue("$PostProcessedFiles$", out postProcessedFiles))
            {
                // For example, "Web.config, App.config ," yields "Web.config" and "App.config";
                // blank and whitespace-only entries are skipped.
                string[] splitFiles = postProcessedFiles.Split(',');
                foreach(string f in splitFiles)
                {
                    string trimmed = null;
                    if(!string.IsNullOrEmpty(f))
                    {
                        trimmed = f.Trim();
                    }
                    if(!string.IsNullOrEmpty(trimmed))
                    {
                        _postProcessedFiles.Add(trimmed);
                    }
                }
            }
            return true;
        }
        public override void ProjectFinishedGenerating(EnvDTE.Project project)
        {
            // The base call runs custom tools before these files are rewritten.
            base.ProjectFinishedGenerating(project);
            Reegenerator.Wrappers.Project reegeneratorProject = Reegenerator.Wrappers.Project.FromProject(project);
            if(!string.IsNullOrEmpty(_xmlNamespace))
            {
                reegeneratorProject.CustomProperties.Add("RgenXmlNamespaceRoot", _xmlNamespace);
            }
            foreach(string path in _postProcessedFiles)
            {
                // Each listed path is resolved relative to the project's folder.
                ProjectItem configFile = ProjectItem.FromPath(project.DTE.Solution, Path.Combine(reegeneratorProject.FullPath, path));
                string fileContent;
                using (StreamReader reader = new StreamReader(configFile.FullPath))
                {
                    fileContent = reader.ReadToEnd();
                }
                // Non-greedy and using (?:.|\n) so a block can span lines, and it ends at the
                // nearest end marker; "a__RemoveStart__x\ny__RemoveEnd__b" becomes "ab".
                Regex removeRegex = new Regex(@"__RemoveStart__((?:.|\n)*?)__RemoveEnd__", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                fileContent = removeRegex.Replace(fileContent, string.Empty);
                // The file is fully read and closed first, so rewriting the same path here is done
                // in a separate step.
                using(StreamWriter writer = new StreamWriter(configFile.FullPath))
                {
                    writer.Write(fileContent);
                }
            }
        }

        /// <summary>
        /// Filled by OnRunStarted and read by ProjectFinishedGenerating.
        /// </summary>
        private List<string> _postProcessedFiles = new List<string>();
    }
}
