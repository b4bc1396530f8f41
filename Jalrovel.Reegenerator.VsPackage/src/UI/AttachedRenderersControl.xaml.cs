/*
 * Code-behind for a control bound to an AttachRenderersModel that edits the model's ordered list
 * of attached renderers. Toolbar buttons for Add, Detach, Up and Down go through one click
 * handler, which then revalidates the whole model, while buttons inside each row toggle or remove
 * that row's renderer. Each row's drop-down tree lists assemblies and renderer types; expanding an
 * assembly loads it on a thread-pool thread, and clicking a type replaces the row's renderer.
 * Adding an assembly through a file dialog chains one-shot Closed and Opened handlers, held in two
 * fields, to reopen the drop-down and focus it.
 */
using Jalrovel.Reegenerator.Generators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;


namespace Jalrovel.Reegenerator.VsPackage.UI {
	internal partial class AttachedRenderersControl : WpfUserControlBase {


		private RoutedEventHandler closedHandler;
		private RoutedEventHandler openedHandler;


		/// <summary>
		/// Reads the model from DataContext on each access, so any handler using it throws
		/// InvalidOperationException when the control is bound to something else or to nothing.
		/// </summary>
		private AttachRenderersModel Model {
			get {
				AttachRenderersModel model = this.DataContext as AttachRenderersModel;

				if (model == null)
					throw new InvalidOperationException(string.Format("DataContext must be bound to a {0} instance", typeof(AttachRenderersModel).FullName));

				return model;
			}
		}


		public AttachedRenderersControl() {
			InitializeComponent();
		}


		/// <summary>
		/// The handler is added on the tree itself, so expansion of any nested TreeViewItem bubbles
		/// up to TreeViewItem_ProjectExpanded.
		/// </summary>
		private void TreeView_Initialized(object sender, System.EventArgs e) {
			TreeView treeView = sender as TreeView;
			if (treeView != null)
				treeView.AddHandler(TreeViewItem.ExpandedEvent, new RoutedEventHandler(TreeViewItem_ProjectExpanded));
		}


		private void Window_Loaded(object sender, RoutedEventArgs e) {
			AutosizeColumns();
		}



		private void AutosizeColumns() {
			lvRenderers.AutosizeColumn("Renderer");
			lvRenderers.AutosizeColumn("Properties");
		}


		private void lvRenderers_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// Keeps the model's selection in step with the list; a selected item that is not a
			// ChooseRendererModel becomes null.
			this.Model.SelectedRenderer = lvRenderers.SelectedItem as ChooseRendererModel;
		}


		/// <summary>
		/// Finds the ListViewItem holding the clicked button and removes that row's renderer,
		/// whether or not the row is selected.
		/// </summary>
		private void ListViewItemDetach_Click(object sender, RoutedEventArgs e) {
			Button button = sender as Button;
			if (button != null) {
				ListViewItem item = lvRenderers.ContainerFromElement(button) as ListViewItem;
				if (item != null) {
					ChooseRendererModel renderer = item.Content as ChooseRendererModel;
					if (renderer != null)
						Model.Renderers.Remove(renderer);
				}
			}
		}



		/// <summary>
		/// Flips IsEnabled on the renderer of the row holding the button, found the same way as in
		/// ListViewItemDetach_Click.
		/// </summary>
		private void ListViewItemDisabled_Click(object sender, RoutedEventArgs e) {
			Button button = sender as Button;
			if (button != null) {
				ListViewItem item = lvRenderers.ContainerFromElement(button) as ListViewItem;
				if (item != null) {
					ChooseRendererModel renderer = item.Content as ChooseRendererModel;
					if (renderer != null)
						renderer.IsEnabled = !renderer.IsEnabled;
				}
			}
		}


		private void ListViewItemRequiresGlobalServices_Click(object sender, RoutedEventArgs e) {
			Button button = sender as Button;
			if (button != null) {
				ListViewItem item = lvRenderers.ContainerFromElement(button) as ListViewItem;
				if (item != null) {
					ChooseRendererModel renderer = item.Content as ChooseRendererModel;
					if (renderer != null)
						renderer.RequiresGlobalServices = !renderer.RequiresGlobalServices;
				}
			}
		}


		/// <summary>
		/// Selecting the row of the focused element means editing inside a row also updates
		/// Model.SelectedRenderer through lvRenderers_SelectionChanged.
		/// </summary>
		private void ListViewElement_GotFocus(object sender, RoutedEventArgs e) {
			FrameworkElement element = e.Source as FrameworkElement;

			if (element != null)
				lvRenderers.SelectedItem = element.DataContext;
		}


		private void ToolBarButton_Click(object sender, RoutedEventArgs e) {
			Button button = sender as Button;

			if (button != null) {
				// An unknown command parameter does nothing here but still triggers the
				// revalidation below.
				switch (button.CommandParameter as string) {
					case "Add":
						AddSelectedRenderer();
						break;
					case "Detach":
						DeleteSelectedRenderer();
						break;
					case "Up":
						ChangeSelectedRendererPosition(-1);
						break;
					case "Down":
						ChangeSelectedRendererPosition(+1);
						break;
				}

				Model.ValidateAll(null);
			}
		}


		private void AddSelectedRenderer() {

			// Adds a blank entry, an empty RgenAttachedRenderer with type info built from an empty
			// string, which the row's drop-down can later replace through
			// TreeViewItem_Renderer_Click.
			var renderer = new ChooseRendererModel(Model, new ChooseRendererModel.ConstructorInfo() {
				Renderer = new RgenAttachedRenderer(),
				TypeInfo = new DynamicCode.RendererTypesLoader.RenderTypeInfo(string.Empty)
			});

			Model.Renderers.Add(renderer);
			lvRenderers.SelectedItem = renderer;
			lvRenderers.Focus();
		}


		/// <summary>
		/// After removal the selection moves to the item that took the deleted one's place, or to
		/// the new last item: deleting index 2 of 3 leaves 2 items, so index drops to 1; deleting
		/// the only item gives -1 and nothing is selected.
		/// </summary>
		private void DeleteSelectedRenderer() {
			ChooseRendererModel renderer = Model.SelectedRenderer;

			if (renderer != null) {
				int index = Model.Renderers.IndexOf(renderer);

				if (index >= 0 && index < Model.Renderers.Count) {
					Model.Renderers.Remove(renderer);
					if (index >= Model.Renderers.Count)
						index--;

					if (index >= 0)
						lvRenderers.SelectedItem = Model.Renderers[index];
				}
			}
		}


		/// <summary>
		/// Moves the selected renderer only when the target index lies inside the list; with the
		/// first item selected, Up gives -1 and nothing changes. Reselecting after Remove and
		/// Insert keeps the moved item selected.
		/// </summary>
		private void ChangeSelectedRendererPosition(int delta) {
			ChooseRendererModel renderer = Model.SelectedRenderer;

			if (renderer != null) {
				int index = Model.Renderers.IndexOf(renderer);

				if (index >= 0 && index < Model.Renderers.Count) {
					index = index + delta;
					if (index >= 0 && index < Model.Renderers.Count) {
						Model.Renderers.Remove(renderer);
						Model.Renderers.Insert(index, renderer);
						lvRenderers.SelectedItem = renderer;
					}
				}
			}
		}


		/// <summary>
		/// Loads the expanded node's assembly off the UI thread; a new work item is queued on every
		/// expansion of such a node.
		/// </summary>
		private void TreeViewItem_ProjectExpanded(object sender, RoutedEventArgs e) {
			TreeViewItem item = e.OriginalSource as TreeViewItem;

			if (item != null) {
				TreeViewAssembly assembly = item.DataContext as TreeViewAssembly;
				if (assembly != null)
					ThreadPool.QueueUserWorkItem(_ => assembly.Load());
			}
		}


		/// <summary>
		/// Selects the enclosing tree item on mouse-down, before the button's Click runs.
		/// </summary>
		private void TreeViewItem_Renderer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			Button button = sender as Button;

			if (button != null) {
				TreeViewItem treeViewItem = button.FindParent<TreeViewItem>();

				if (treeViewItem != null)
					treeViewItem.IsSelected = true;
			}
		}


		/// <summary>
		/// Builds a replacement renderer from the clicked node: a type from a loaded assembly keeps
		/// the row's extension, enabled flag and properties, while a built-in renderer starts from
		/// fixed defaults pointing at the Reegenerator assembly.
		/// </summary>
		private void TreeViewItem_Renderer_Click(object sender, RoutedEventArgs e) {
			Button button = sender as Button;

			if (button != null) {
				TreeView treeView = button.FindParent<TreeView>();

				if (treeView != null) {
					ChooseRendererModel model = treeView.DataContext as ChooseRendererModel;

					if (model != null) {
						RgenAttachedRenderer renderer = null;
						DynamicCode.RendererTypesLoader.RenderTypeInfo typeInfo = null;

						TreeViewRenderer treeViewRenderer = button.DataContext as TreeViewRenderer;
						if (treeViewRenderer != null) {
							renderer = new RgenAttachedRenderer() {
								ClassName = treeViewRenderer.TypeInfo.FullName,
								Extension = model.Extension,
								IsEnabled = model.Renderer.IsEnabled,
								Item = treeViewRenderer.Parent.Assembly.RendererItem,
								ItemElementName = treeViewRenderer.Parent.Assembly.RendererItemElementName,
								Properties = model.Renderer.Properties,
								RequiresGlobalServices = treeViewRenderer.TypeInfo.RequiresGlobalServices
							};

							// An empty extension, as on a newly added row, falls back to the
							// type's default extension.
							if (string.IsNullOrEmpty(renderer.Extension))
								renderer.Extension = treeViewRenderer.TypeInfo.DefaultExtension;

							typeInfo = treeViewRenderer.TypeInfo;
						}


						TreeViewBuiltInRenderer builtInRenderer = button.DataContext as TreeViewBuiltInRenderer;
						if (builtInRenderer != null) {
							renderer = new RgenAttachedRenderer() {
								ClassName = builtInRenderer.ClassName,
								Extension = builtInRenderer.DefaultExtension,
								IsEnabled = true,
								Item = @"$(ReegeneratorDir)\Jalrovel.Reegenerator.dll",
								ItemElementName = ItemChoiceType.AssemblyPath,
								Properties = null,
								RequiresGlobalServices = false
							};
							// Built-in renderers pass no type info to ChangeRenderer.
							typeInfo = null;
						}

						if (renderer != null) {
							model.ChangeRenderer(new ChooseRendererModel.ConstructorInfo() {
								Renderer = renderer,
								TypeInfo = typeInfo
							});

							// Closes this row's drop-down after the choice, then resizes columns
							// to fit the new renderer's values.
							ListViewItem item = lvRenderers.ContainerFromElement(button) as ListViewItem;
							if (item != null) {
								DropDownButton ddb = item.GetOffsprings<DropDownButton>().FirstOrDefault(b => b.Name == "rendererDropDownButton");
								if (ddb != null)
									ddb.IsOpen = false;
							}

							AutosizeColumns();
						}
					}
				}
			}
		}


		private void RendererDropDownButton_Closed(object sender, RoutedEventArgs e) {

		}


		/// <summary>
		/// Lets the user pick a .dll, expands the assemblies node and appends the file as a
		/// selected node. The row's drop-down is reopened after the dialog whatever the result; on
		/// success a Closed handler is stored so the next close reopens it once more.
		/// </summary>
		private void TreeViewAssemblies_Add_Click(object sender, RoutedEventArgs e) {
			Button button = sender as Button;

			if (button != null) {
				TreeViewAssemblies assembliesNode = button.DataContext as TreeViewAssemblies;

				if (assembliesNode != null) {
					DropDownButton dropDownButton = null;

					ListViewItem item = lvRenderers.ContainerFromElement(button) as ListViewItem;
					if (item != null)
						dropDownButton = item.GetOffsprings<DropDownButton>().FirstOrDefault(b => b.Name == "rendererDropDownButton");

					var openFileDiag = new Microsoft.Win32.OpenFileDialog();
					openFileDiag.DefaultExt = "*.dll";
					openFileDiag.Filter = "Assembly files (.dll)|*.dll";
					bool? result = openFileDiag.ShowDialog();

					if (dropDownButton != null)
						dropDownButton.IsOpen = true;

					if (result == true) {
						if (dropDownButton != null) {
							this.closedHandler = new RoutedEventHandler(ddb_Closed);
							dropDownButton.Closed += this.closedHandler;
						}

						assembliesNode.IsExpanded = true;
						assembliesNode.Assemblies.Add(new TreeViewAssembly(Model, openFileDiag.FileName, null) { IsSelected = true });
					}
				}
			}
		}


		/// <summary>
		/// One-shot: unsubscribes itself, swaps in a one-shot Opened handler and reopens the
		/// drop-down.
		/// </summary>
		private void ddb_Closed(object sender, RoutedEventArgs e) {
			DropDownButton ddb = sender as DropDownButton;
			if (ddb != null) {
				ddb.Closed -= this.closedHandler;
				this.closedHandler = null;
				this.openedHandler = new RoutedEventHandler(ddb_Opened);
				ddb.Opened += this.openedHandler;
				ddb.IsOpen = true;
			}
		}


		/// <summary>
		/// Unsubscribes itself, then gives focus to the first focusable control in the drop-down
		/// tree.
		/// </summary>
		private void ddb_Opened(object sender, RoutedEventArgs e) {
			DropDownButton ddb = sender as DropDownButton;
			if (ddb != null) {
				ddb.Opened -= this.openedHandler;
				this.openedHandler = null;
				TreeView treeView = ddb.DropDownContent as TreeView;
				if (treeView != null) {
					var control = treeView.GetChildren<Control>().FirstOrDefault(c => c.Focusable);
					if (control != null)
						control.Focus();
				}
			}
		}




	}


}
