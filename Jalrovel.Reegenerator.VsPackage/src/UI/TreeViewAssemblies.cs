/*
 * Tree view models for choosing renderer types from assemblies. Each TreeViewAssembly starts with
 * a single "Loading..." child. Load reads the assembly's renderer types through a loader created
 * via AppDomainWrapper and groups their dotted full names into a TreeViewNamespace tree. It then
 * replaces Children and raises a change notification. Load and the Children getter share one lock,
 * so a reader never sees the collection while it is being swapped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Jalrovel.Reegenerator.DynamicCode;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
	class TreeViewAssemblies : INotifyPropertyChanged
	{
		public AttachRenderersModel attachRenderersModel { get; private set; }

		public TreeViewAssemblies(AttachRenderersModel attachRenderersModel)
		{
			this.attachRenderersModel = attachRenderersModel;
		}

		ObservableCollection<TreeViewAssembly> assemblies = new ObservableCollection<TreeViewAssembly>();

		public ObservableCollection<TreeViewAssembly> Assemblies { get { return assemblies; } }

		bool isExpanded = false;

		public bool IsExpanded
		{
			get { return isExpanded; }
			set { isExpanded = value; OnPropertyChanged("IsExpanded"); }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;

			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
	}

	class TreeViewAssembly : INotifyPropertyChanged
	{
		public TreeViewAssembly(AttachRenderersModel attachRenderersModel, string assemblyPath, string buildError)
		{
			this.AttachRenderersModel = attachRenderersModel;
			this.AssemblyPath = assemblyPath;
			this.BuildError = buildError;
			// The root namespace starts with an empty name; ProcessNamespace may extend it when it
			// merges single-child levels.
			this.RootNamespace = new TreeViewNamespace(this, null, string.Empty);
		}

		public virtual string RendererItem
		{
			get
			{
				return AttachRenderersModel.CompressPath(this.AssemblyPath);
			}
		}

		public virtual Generators.ItemChoiceType RendererItemElementName
		{
			get
			{
				return Generators.ItemChoiceType.AssemblyPath;
			}
		}

		private object lockObject = new object();
		private ObservableCollection<object> children = new ObservableCollection<object>(new string[] { "Loading..." });

		public AttachRenderersModel AttachRenderersModel { get; private set; }

		public string AssemblyPath { get; private set; }

		public string BuildError { get; private set; }

		public string Name
		{
			get
			{
				// Reads the assembly name from the file on each call; AssemblyName.GetAssemblyName
				// throws if the file is not a valid assembly.
				return AssemblyName.GetAssemblyName(this.AssemblyPath).Name;
			}
		}

		bool isSelected = false;

		public bool IsSelected
		{
			get { return isSelected; }
			set { isSelected = value; OnPropertyChanged("IsSelected"); }
		}

		bool isExpanded = false;

		public bool IsExpanded
		{
			get { return isExpanded; }
			set { isExpanded = value; OnPropertyChanged("IsExpanded"); }
		}

		bool isLoaded = false;

		public ObservableCollection<object> Children
		{
			get
			{
				lock (lockObject)
				{
					return children;
				}
			}
		}

		public TreeViewNamespace RootNamespace { get; private set; }

		RendererTypesLoader.RenderTypeInfo[] typeInfos = null;

		bool typeInfosLoaded = false;

		public RendererTypesLoader.RenderTypeInfo[] TypeInfos
		{
			get
			{
				if (!typeInfosLoaded)
				{
					// When a build error exists the loader is skipped and typeInfos stays null; in
					// either case no later read loads again.
					if (string.IsNullOrEmpty(BuildError))
					{
						using (var appDomain = new AppDomainWrapper())
						using (var loader = appDomain.CreateInstanceAndUnwrap<RendererTypesLoader>())
						{
							typeInfos = loader.GetRenderTypes(this.AssemblyPath);
						}
					}

					typeInfosLoaded = true;
				}

				return typeInfos;
			}
		}

		internal void Load()
		{
			lock (lockObject)
			{
				if (!isLoaded)
				{

					// Starts from BuildError, so a build error becomes the only child.
					string error = this.BuildError;

					try
					{
						var types = this.TypeInfos;

						if (types != null)
						{
							// Types marked HideInDialog are left out, and names are split on dots,
							// e.g. "A.B.C" becomes ["A","B","C"].
							var splits = (from t in types
										  where !t.HideInDialog
										  select t.FullName.Split(new char[] { '.' })).ToArray();

							ProcessNamespace(this.RootNamespace, 0, splits, types);

							// Namespace nodes come first, then renderers; Union also drops
							// duplicates by default equality.
							this.children = new ObservableCollection<object>(this.RootNamespace.Namespaces.OfType<object>()
								.Union(this.RootNamespace.Renderers));
						}
					}
					catch (Exception ex)
					{
						error = ex.Message;
					}

					// An error message replaces the whole child list, including nodes built before
					// the exception.
					if (!string.IsNullOrEmpty(error))
					{
						this.children = new ObservableCollection<object>(new string[] { error });
					}

					// Set even after a failure, so Load runs its body at most once.
					isLoaded = true;

					OnPropertyChanged("Children");
				}
			}
		}



		/// <summary>
		/// At each level, names with more segments are grouped by their current segment, and names
		/// ending here become renderers found by full name. A lone group with no renderers is
		/// merged into the current node's name instead of nesting. Example: "A.B.X" and "A.B.Y"
		/// give a root named "A.B" holding renderers X and Y.
		/// </summary>
		private void ProcessNamespace(TreeViewNamespace root, int level, IEnumerable<string[]> splits, RendererTypesLoader.RenderTypeInfo[] types)
		{
			var groups = (from s in splits
						  where level < s.Length - 1
						  let g = s[level]
						  group s by g into g
						  select g).ToList();

			var fullNamespaceName = root.FullName;

			(from s in splits
			 where level == s.Length - 1
			 let r = s[level]
			 select r).ToList().ForEach(r =>
			 {
				 var ti = types.FirstOrDefault(t => t.FullName == (fullNamespaceName.Length > 0 ? fullNamespaceName + "." : string.Empty) + r);

				 if (ti != null)
				 {
					 root.Renderers.Add(new TreeViewRenderer(root, r, ti));
				 }
			 });

			if (groups.Count == 1 && root.Renderers.Count == 0)
			{
				root.Name += (root.Name.Length > 0 ? "." : string.Empty) + groups[0].Key;
				ProcessNamespace(root, level + 1, splits, types);
			}
			else
			{
				foreach (var g in groups)
				{
					// Each child namespace is linked to this assembly and to its parent node, then
					// filled recursively with only its group's names.
					var child = new TreeViewNamespace(this, root, g.Key);

					ProcessNamespace(child, level + 1, g, types);

					root.Namespaces.Add(child);
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;

			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
