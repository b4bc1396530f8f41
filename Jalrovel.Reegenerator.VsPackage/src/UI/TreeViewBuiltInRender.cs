/*
 * Lists the built-in renderers offered for selection: XSD class generation plus CSS and JavaScript
 * minification. Each entry holds its renderer class's full name, a description, display text and,
 * for the minifiers only, a default output extension.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Jalrovel.Reegenerator;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
	class TreeViewBuiltInRenderers
	{

		ObservableCollection<TreeViewBuiltInRenderer> children = null;

		public ObservableCollection<TreeViewBuiltInRenderer> Children
		{
			get
			{
				// The list is built on first access and the same collection is returned
				// afterwards.
				if (children == null)
				{
					children = new ObservableCollection<TreeViewBuiltInRenderer>(
						new TreeViewBuiltInRenderer[]
						{
							new TreeViewBuiltInRenderer(this)
							{
								// Xsd sets no DefaultExtension, so that property stays null for
								// it.
								ClassName = typeof(Jalrovel.Reegenerator.Generators.Xsd.CodeRenderer).FullName,
								Description = "Generates serializable classes from XSD schemas",
								DisplayText = "Xsd"
							},
							new TreeViewBuiltInRenderer(this)
							{
								ClassName = typeof(Jalrovel.Reegenerator.Generators.Web.MinifyCss).FullName,
								Description = "Minifies CSS files",
								DisplayText = "MinifyCss",
								DefaultExtension = ".min.css"
							},
							new TreeViewBuiltInRenderer(this)
							{
								ClassName = typeof(Jalrovel.Reegenerator.Generators.Web.MinifyJavaScript).FullName,
								Description = "Minifies javascript files",
								DisplayText = "MinifyJavaScript",
								DefaultExtension = ".min.js"
							}
						});
				}

				return children;
			}
		}
	}

	class TreeViewBuiltInRenderer
	{
		public TreeViewBuiltInRenderers Parent { get; private set; }

		public TreeViewBuiltInRenderer(TreeViewBuiltInRenderers parent)
		{
			this.Parent = parent;
		}

		public string DisplayText { get; set; }

		public string Description { get; set; }

		public string ClassName { get; set; }

		public string DefaultExtension { get; set; }
	}


}
