/*
 * View model for one renderer row in a ChooseRenderersModel list. It edits the value returned by
 * RgenAttachedRenderer.Clone rather than the renderer that was passed in. It loads the renderer's
 * type info from the parent on first use, builds editable properties by matching type properties
 * to the saved values, and checks the extension against earlier renderers and the parent's project
 * items. ChangeRenderer swaps in a new renderer and raises change notifications for every derived
 * property, so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using Jalrovel.Reegenerator.DynamicCode;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
	class ChooseRendererModel : INotifyPropertyChanged
	{
		public ChooseRenderersModel Parent { get; private set; }

		public Generators.RgenAttachedRenderer Renderer { get; private set; }

		public ChooseRendererModel(ChooseRenderersModel parent, ConstructorInfo info)
		{
			this.Parent = parent;

			Init(info);
		}

		void Init(ConstructorInfo info)
		{
			// Later edits go to the object returned by Clone, not to info.Renderer.
			this.Renderer = Generators.RgenAttachedRenderer.Clone(info.Renderer);
			this.typeInfo = info.TypeInfo;
			// When type info is supplied, the TypeInfo getter never asks the parent; when it is
			// null, loading waits until the first read.
			this.typeInfoLoaded = this.typeInfo != null;

			// Cleared so the next read of Properties rebuilds the list from the new renderer and
			// type info.
			this.properties = null;
		}

		public void ChangeRenderer(ConstructorInfo info)
		{
			// Cleared before Init so an error from the previous renderer does not mark the new one
			// invalid; a new load failure can set it again.
			this.BuildError = null;

			Init(info);

			OnPropertyChanged("Renderer");
			OnPropertyChanged("TypeInfo");
			OnPropertyChanged("Extension");
			OnPropertyChanged("IsEnabled");
			OnPropertyChanged("RequiresGlobalServices");
			OnPropertyChanged("Properties");
			OnPropertyChanged("HasProperties");
			OnPropertyChanged("DisplayText");
			OnPropertyChanged("ItemChoiceTypeText");

			this.OnValidationPropertiesChanged();
		}

		RendererTypesLoader.RenderTypeInfo typeInfo;

		bool typeInfoLoaded = false;

		public RendererTypesLoader.RenderTypeInfo TypeInfo
		{
			get
			{
				// Loads at most once per Init. On an exception the message goes to BuildError,
				// typeInfo stays as it was (null after Init with no info), and the load is not
				// retried.
				if (!typeInfoLoaded)
				{
					try
					{
						typeInfo = this.Parent.GetTypeInfo(Renderer);
					}
					catch (Exception ex)
					{
						this.BuildError = ex.Message;
					}

					typeInfoLoaded = true;
				}

				return typeInfo;
			}
		}

		ObservableProperties properties;

		public ObservableProperties Properties
		{
			get
			{
				if (properties == null)
				{
					// Left outer join on name. Each type property appears with its matching saved
					// renderer property, or with null if there is none. Saved properties with no
					// matching type property are dropped. Example: type properties A and B, saved
					// B=5 and C=1, give (A, null) and (B, 5).
					var typeInfoProperties =
						(from typeInfoProperty in ((TypeInfo != null ? TypeInfo.Properties : null) ?? new List<RendererTypesLoader.RenderTypeInfo.Property>())
						 join rp in (Renderer.Properties ?? new List<Generators.RgenAttachedRendererProperty>()) on typeInfoProperty.Name equals rp.Name into g
						 from rendererProperty in g.DefaultIfEmpty()
						 select new
						 {
							 typeInfoProperty,
							 rendererProperty
						 });

					properties = new ObservableProperties(typeInfoProperties.Select(p => new ObservableProperty(this, p.typeInfoProperty, p.rendererProperty != null ? p.rendererProperty.ValueAsObject : null)));

					foreach (var p in properties)
					{
						// Any property edit raises the IsValid, ValidationErrors and
						// ValidationMessage notifications on this row.
						p.PropertyChanged += ObservablePropertyChanged;
					}

					// Replaces the renderer's list with the one held by the observable properties,
					// so it follows the type's property set.
					Renderer.Properties = properties.Select(p => p.RendererProperty).ToList();
				}

				return properties;
			}
		}

		void ObservablePropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.OnValidationPropertiesChanged();
		}

		internal void OnValidationPropertiesChanged()
		{
			OnPropertyChanged("IsValid");
			OnPropertyChanged("ValidationErrors");
			OnPropertyChanged("ValidationMessage");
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

		public bool HasProperties
		{
			get
			{
				// Reading this forces the lazy build of Properties.
				return this.Properties.Count > 0;
			}
		}

		public string BuildError { get; set; }
		
		public bool IsEnabled
		{
			get
			{
				return Renderer.IsEnabled;
			}

			set
			{
				Renderer.IsEnabled = value;

				OnPropertyChanged("IsEnabled");
			}
		}

		public string Extension
		{
			get
			{
				return Renderer.Extension;
			}

			set
			{
				Renderer.Extension = value;

				OnPropertyChanged("Extension");
				this.OnValidationPropertiesChanged();
			}
		}

		public bool RequiresGlobalServices
		{
			get
			{
				return Renderer.RequiresGlobalServices;
			}

			set
			{
				Renderer.RequiresGlobalServices = value;

				OnPropertyChanged("RequiresGlobalServices");
			}
		}

		/// <summary>
		/// Maps each item choice type to a label (Item1) and a description (Item2).
		/// ItemChoiceTypeText reads only Item1, and the Dictionary indexer throws
		/// KeyNotFoundException for a value not listed here.
		/// </summary>
		static readonly Dictionary<Generators.ItemChoiceType, Tuple<string, string>> itemChoiceTypeModel =
			new Dictionary<Generators.ItemChoiceType, Tuple<string, string>>()
			{
				{ Generators.ItemChoiceType.AssemblyName, new Tuple<string, string>("Assembly Name", "An assemblies stored in the GAC") },
				{ Generators.ItemChoiceType.AssemblyPath, new Tuple<string, string>("Assembly Path", "An assembly directly referenced by its path") },
				{ Generators.ItemChoiceType.ProjectName, new Tuple<string, string>("Project Name", "The project's unique name within the solution") },
				{ Generators.ItemChoiceType.ProjectPath, new Tuple<string, string>("Project Path", "The project's path relative to the solution the solution") },
				{ Generators.ItemChoiceType.TemplatePath, new Tuple<string, string>("Template Path", "The template path relative to the projecdt item") },
			};

		public string ItemChoiceTypeText
		{
			get
			{
				return itemChoiceTypeModel[this.Renderer.ItemElementName].Item1;
			}
		}

		public string DisplayText
		{
			get
			{
				// Fallback order is TypeInfo.DisplayName, then TypeInfo.FullName, then
				// Renderer.ClassName, then the fixed "Empty renderer".
				string text = null;

				if (TypeInfo != null)
					text = string.IsNullOrEmpty(TypeInfo.DisplayName) ? TypeInfo.FullName : TypeInfo.DisplayName;

				if (string.IsNullOrEmpty(text) && Renderer != null)
					text = Renderer.ClassName;

				return string.IsNullOrEmpty(text) ? "Empty renderer" : text;
			}
		}

		public bool IsValid
		{
			get
			{
				// The && chain stops at the first failing check, so later checks do not run once
				// one fails.
				return string.IsNullOrEmpty(BuildError) && ValidateRenderer() && ValidateExtension() && ValidateEmptyExtension() && ValidateDuplicatedExtension() && Properties.All(p => p.IsValid) && ValidateProjectItems();
			}
		}

		private bool ValidateRenderer()
		{
			// The loaded type's full name must exactly equal the configured class name, and both
			// the class name and the item must be non-blank.
			return Renderer != null && !string.IsNullOrWhiteSpace(Renderer.ClassName)
				&& !string.IsNullOrWhiteSpace(Renderer.Item)
				&& TypeInfo != null && !string.IsNullOrWhiteSpace(TypeInfo.FullName) && TypeInfo.FullName == Renderer.ClassName;
		}

		private bool ValidateExtension()
		{
			// An empty extension passes this check. Otherwise the rationalized extension must
			// contain none of the characters that are invalid in a file name.
			return Extensions.ExtensionIsEmpty(Extension) || !Path.GetInvalidFileNameChars().Intersect(Extensions.ExtensionRationalize(Extension)).Any();
		}

		private bool ValidateEmptyExtension()
		{
			// An empty extension is allowed only for the renderer at index 0, unless the parent
			// validates rows one at a time. A row missing from Parent.Renderers has index -1 and
			// fails.
			return !Extensions.ExtensionIsEmpty(Extension) || this.Parent.IndividualValidationOnly || Parent.Renderers.IndexOf(this) == 0;
		}





		/// <summary>
		/// Compares only with renderers earlier in the list, so in a duplicate pair only the later
		/// one fails. Example: extensions [.a, .b, .a] make only index 2 invalid.
		/// </summary>
		private bool ValidateDuplicatedExtension()
		{
			if (!this.Parent.IndividualValidationOnly)
			{
				var i = Parent.Renderers.IndexOf(this);

				if (i > 0)
				{
					return !Parent.Renderers.Take(i).Where(r => Jalrovel.Reegenerator.Extensions.ExtensionEquivalent(r.Extension, Extension)).Any();
				}
			}

			return true;
		}

		private bool ValidateProjectItems()
		{
			return Parent.ProjectItems.All(pi => ValidateProjectItem(pi));
		}

		private bool ValidateProjectItem(Wrappers.ProjectItem pi)
		{
			return ValidateProjectItemSameAsDesignerExtension(pi) && ValidateProjectItemSameName(pi);
		}

		private bool ValidateProjectItemSameAsDesignerExtension(Wrappers.ProjectItem pi)
		{
			// Every renderer after the first must use an extension different from the project's
			// default designer extension.
			if (!Parent.IndividualValidationOnly && Parent.Renderers.IndexOf(this) > 0 && Extensions.ExtensionEquivalent(this.Extension, pi.Project.DefaultDesignerExtension))
			{
				return false;
			}

			return true;
		}

		private bool ValidateProjectItemSameName(Wrappers.ProjectItem pi)
		{
			// The extension must differ from the project item's own extension, for every renderer
			// including the first.
			return !Extensions.ExtensionEquivalent(this.Extension, pi.Extension);
		}

		public IEnumerable<string> ValidationErrors
		{
			// Lazy iterator that repeats the IsValid checks. Each else-if chain yields at most one
			// message: one for the build error or the renderer, and one for the extension. Then it
			// yields property errors and one message per failing project item.
			get
			{
				if (!string.IsNullOrEmpty(BuildError))
				{
					yield return BuildError;
				}
				else if (!ValidateRenderer())
				{
					yield return "Invalid renderer definition";
				}

				if (!ValidateExtension())
				{
					yield return "Invalid extension";
				}
				else if (!ValidateEmptyExtension())
				{
					yield return "Extension must be specified for all renderers except the first one";
				}
				else if (!ValidateDuplicatedExtension())
				{
					yield return "Duplicated extension";
				}

				foreach (var ve in Properties.Where(p => !p.IsValid)
					.SelectMany(p => p.ValidationErrors))
				{
					yield return ve;
				}


				foreach (var pi in Parent.ProjectItems.Where(p => !ValidateProjectItem(p)))
				{
					if (!ValidateProjectItemSameAsDesignerExtension(pi))
					{
						yield return string.Format("Extension is same as first renderer's default extension for {0}", pi.Name);
					}
					else if (!ValidateProjectItemSameName(pi))
					{
						yield return string.Format("Extension would result in a generated file with the same name as {0}", pi.Name);
					}
				}
			}
		}

		public string ValidationMessage
		{
			get
			{
				// Returns an empty string when there are no errors.
				return string.Join(Environment.NewLine, ValidationErrors);
			}
		}

		/// <summary>
		/// Carries a renderer and optional preloaded type info into the constructor and
		/// ChangeRenderer.
		/// </summary>
		public struct ConstructorInfo
		{
			public Jalrovel.Reegenerator.Generators.RgenAttachedRenderer Renderer;

			public RendererTypesLoader.RenderTypeInfo TypeInfo;
		}
	}
}
