/*
 * Sets up the namespace for an item template from where the user added the item. When the wizard
 * starts, it records the first active solution project and the folder of the first selected item.
 * It then turns that folder's path relative to the project root into a dotted namespace. The
 * result is put into the $VBNamespaceBegin$ and $VBNamespaceEnd$ replacements. Subclasses can read
 * Project and Directory once OnRunStarted has run.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Jalrovel.Reegenerator.Wizards;
using Jalrovel.Reegenerator.Wrappers;

namespace Jalrovel.Reegenerator.VsPackage.Wizards.ItemTemplates
{
    public abstract class BaseItemWizard : BaseWizard
    {
        /// <summary>
        /// Set in OnRunStarted from the first active solution project. It stays null when nothing
        /// is selected.
        /// </summary>
        private Project _project;
        /// <summary>
        /// Folder of the selected item, or the project root when a project node is selected. It
        /// stays null when neither is available.
        /// </summary>
        private string _directory;

        protected Project Project
        {
            get { return _project; }
        }

        public string Directory
        {
            get { return _directory; }
        }

        public override bool OnRunStarted(Dictionary<string, string> replacementsDictionary)
        {
            // Both tokens default to empty, so the template expands to no namespace block when no
            // namespace can be derived.
            var replacementNamespaceStart = string.Empty;
            var replacementNamespaceEnd = string.Empty;

            if (((Array)this.DTE.ActiveSolutionProjects).Length > 0 &&
                this.DTE.SelectedItems.Count > 0)
            {
                var selectedProject = (EnvDTE.Project)((Array)this.DTE.ActiveSolutionProjects).GetValue(0);
                this._project = Project.FromProject(selectedProject);

                var selectedItem = this.DTE.SelectedItems.Item(1);

                if (selectedItem.ProjectItem != null)
                {
                    // When an item (such as a folder) is selected, its directory is used. When the
                    // project node itself is selected, the project root is used instead.
                    this._directory = ProjectItem.FromProjectItem(selectedItem.ProjectItem).Directory;
                }
                else if (selectedItem.Project != null)
                {
                    this._directory = Project.FromProject(selectedItem.Project).FullPath;
                }

                if (!String.IsNullOrEmpty(this._directory))
                {
                    // The project root prefix is cut off and separators become dots. For example,
                    // root "C:\P\" and directory "C:\P\Models\Data\" give "Models.Data.", and the
                    // trimming below turns that into "Models.Data". This assumes the directory
                    // starts with the project path.
                    var nameSpace = this._directory.Substring(
                        this._project.FullPath.Length,
                        this._directory.Length - this._project.FullPath.Length).Replace('\\', '.');

                    if (nameSpace.StartsWith(".", StringComparison.InvariantCulture))
                    {
                        nameSpace = nameSpace.Substring(1);
                    }

                    if (nameSpace.EndsWith(".", StringComparison.InvariantCulture))
                    {
                        nameSpace = nameSpace.Substring(0, nameSpace.Length - 1);
                    }

                    if (!String.IsNullOrEmpty(nameSpace))
                    {
                        replacementNamespaceStart = "Namespace " + nameSpace;
                        replacementNamespaceEnd = "End Namespace";
                    }
                }
            }

            // The keys are added even when they are empty, so the template tokens are always
            // replaced. Dictionary.Add throws if either key is already present.
            replacementsDictionary.Add("$VBNamespaceBegin$", replacementNamespaceStart);
            replacementsDictionary.Add("$VBNamespaceEnd$", replacementNamespaceEnd);
            return true;
        }
    }
}
