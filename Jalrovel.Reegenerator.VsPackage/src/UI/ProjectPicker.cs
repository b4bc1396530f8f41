/*
 * Lists projects by display name while reporting their unique name. ProjectType, ShowAll and
 * Solution each call Reload when set. Reload rebuilds the items from the solution's projects,
 * sorted by name, and selects again the project chosen before if it is still listed. With no
 * solution the list is empty.
 */
namespace Jalrovel.Reegenerator.Wizards
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// A drop-down list of the solution's projects whose RgenProjectType property (written by the project template
    /// wizards) equals <see cref="ProjectType"/>, or of all its projects when <see cref="ShowAll"/> is set.
    /// <see cref="SelectedProject"/> is the chosen project's unique name, or null.
    /// </summary>
    public class ProjectPicker : ComboBox
    {
        private EnvDTE.Solution solution;
        private string projectType;
        private bool showAll;

        public ProjectPicker()
        {
            // DropDownList allows no typed text, so SelectedItem is always an Entry or nothing.
            DropDownStyle = ComboBoxStyle.DropDownList;
            Size = new Size(200, 21);
        }

        [Category("Behavior"), DefaultValue(null)]
        public string ProjectType
        {
            get { return projectType; }
            set
            {
                projectType = value;
                Reload();
            }
        }

        [Category("Behavior"), DefaultValue(false)]
        public bool ShowAll
        {
            get { return showAll; }
            set
            {
                showAll = value;
                Reload();
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public EnvDTE.Solution Solution
        {
            get { return solution; }
            set
            {
                solution = value;
                Reload();
            }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string SelectedProject
        {
            get
            {
                var entry = SelectedItem as Entry;
                return entry == null ? null : entry.UniqueName;
            }
        }

        private void Reload()
        {
            // Read before Items.Clear, which drops the selection. For example, turning ShowAll on
            // keeps the chosen project selected. If that project is no longer listed, nothing is
            // selected and SelectedProject returns null.
            string selected = SelectedProject;
            Items.Clear();
            if (solution == null)
            {
                return;
            }
            foreach (Wrappers.Project project in Wrappers.Solution.GetSolutionProjects(solution).Values.OrderBy(p => p.Name))
            {
                if (showAll || IsOfType(project))
                {
                    int index = Items.Add(new Entry { Name = project.Name, UniqueName = project.UniqueName });
                    if (project.UniqueName == selected)
                    {
                        // Only the entry whose unique name equals the earlier selection is
                        // reselected.
                        SelectedIndex = index;
                    }
                }
            }
        }

        private bool IsOfType(Wrappers.Project project)
        {
            try
            {
                string type;
                // The comparison ignores case, so a stored "Renderers" matches a ProjectType of
                // "renderers". A project without the property never matches.
                return project.CustomProperties.TryGetValue("RgenProjectType", out type) && string.Equals(type, projectType, StringComparison.OrdinalIgnoreCase);
            }
            catch (NotSupportedException)
            {
                // A project that keeps no properties in a project file has no type.
                return false;
            }
        }

        /// <summary>
        /// The combo box shows ToString, the project name; UniqueName is what SelectedProject hands
        /// back.
        /// </summary>
        private class Entry
        {
            public string Name;
            public string UniqueName;

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
