/*
 * Node types for the renderer picker tree: a project node, namespace nodes that nest namespaces
 * and renderers, and renderer leaves holding reflected type info. Namespace and renderer nodes
 * build dotted full names by walking their Parent chain. A namespace exposes its sub-namespaces
 * followed by its renderers as one Children list for binding.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.VisualStudio.Shell.Interop;
using System.Windows.Media;
using Jalrovel.Reegenerator;
using Jalrovel.Reegenerator.DynamicCode;
using Jalrovel.Reegenerator.Wrappers;
using System.Windows;
using System.ComponentModel;
using Jalrovel.Reegenerator.Generators;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
    /// <summary>
    /// Tree node for a solution project that supplies renderers. Its renderer reference is stored
    /// as a ProjectPath path relative to the solution.
    /// </summary>
    internal class TreeViewProject : TreeViewAssembly
    {
        public Project Inner { get; private set; }

        public TreeViewProject(AttachRenderersModel attachRenderersModel, Project project, string assemblyPath, string buildError)
            : base(attachRenderersModel, assemblyPath, buildError)
        {
            this.Inner = project;
        }

        /// <summary>
        /// AttachRenderersModel.GetTypeInfo expands this value and compares it case-insensitively
        /// with each loaded project's FullName path.
        /// </summary>
        public override string RendererItem
        {
            get
            {
                return Inner.RelativePathToSolution;
            }
        }

        public override ItemChoiceType RendererItemElementName
        {
            get
            {
                return ItemChoiceType.ProjectPath;
            }
        }

        /// <summary>
        /// Returns the project's Name, not the Inner.FullName path that GetTypeInfo compares
        /// against.
        /// </summary>
        public string FullName
        {
            get
            {
                return Inner.Name;
            }
        }

        public System.Drawing.Image CustomImage
        {
            get
            {
                return Inner.SolutionExplorerIcon;
            }
        }
    }

    internal class TreeViewNamespace
    {
        public TreeViewAssembly Assembly { get; private set; }
        public TreeViewNamespace Parent { get; private set; }
        public TreeViewNamespace(TreeViewAssembly assembly, TreeViewNamespace parent, string name)
        {
            this.Assembly = assembly;
            this.Parent = parent;
            this.Name = name;
        }

        public string Name { get; set; }
        /// <summary>
        /// The dotted name is built from the parent chain. For example, root "A" with child "B"
        /// gives "A.B"; a root with no name adds nothing, so its child "B" gives "B".
        /// </summary>
        public string FullName { get { return (Parent == null || Parent.FullName.Length == 0 ? string.Empty : Parent.FullName + ".") + Name; } }

        private ObservableCollection<TreeViewNamespace> namespaces = new ObservableCollection<TreeViewNamespace>();
        public ObservableCollection<TreeViewNamespace> Namespaces { get { return this.namespaces; } }


        private ObservableCollection<TreeViewRenderer> renderers = new ObservableCollection<TreeViewRenderer>();
        public ObservableCollection<TreeViewRenderer> Renderers { get { return this.renderers; } }

        /// <summary>
        /// A new collection is built on every read, sub-namespaces first and then renderers, so
        /// later changes to Namespaces or Renderers do not show up in a collection already
        /// returned.
        /// </summary>
        public ObservableCollection<object> Children
        {
            get
            {
                return
                    new ObservableCollection<object>(
                        Namespaces.OfType<object>().Union(Renderers)
                        );
            }
        }
    }

    internal class TreeViewRenderer
    {
        public TreeViewNamespace Parent { get; private set; }
        public RendererTypesLoader.RenderTypeInfo TypeInfo { get; private set; }
        public TreeViewRenderer(TreeViewNamespace parent, string name, RendererTypesLoader.RenderTypeInfo typeInfo)
        {
            this.Parent = parent;
            this.Name = name;
            this.TypeInfo = typeInfo;
        }

        public string Name { get; private set; }
        /// <summary>
        /// Uses the same rule as namespaces. For example, parent "A.B" and name "R" give "A.B.R".
        /// </summary>
        public string FullName { get { return (Parent == null || Parent.FullName.Length == 0 ? string.Empty : Parent.FullName + ".") + Name; } }
        /// <summary>
        /// Falls back in order: the type's DisplayName, the type's FullName, the node Name, and
        /// finally the text "Empty renderer".
        /// </summary>
        public string DisplayText
        {
            get
            {
                var displayText = (string)null;
                if (TypeInfo != null)
                {
                    displayText = string.IsNullOrEmpty(TypeInfo.DisplayName) ? TypeInfo.FullName : TypeInfo.DisplayName;
                }
                if(string.IsNullOrEmpty(displayText))
                {
                    displayText = this.Name;
                }
                return string.IsNullOrEmpty(displayText) ? "Empty renderer" : displayText;
            }
        }
    }
}
