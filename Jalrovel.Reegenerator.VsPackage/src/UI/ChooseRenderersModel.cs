using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Jalrovel.Reegenerator.DynamicCode;
using Jalrovel.Reegenerator.Generators;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
    /// <summary>
    /// Model of a list of renderers being chosen (attached to items, or a snippet to run): the rows, the selected row
    /// and their validation. The rows are read from GetRenderers on first use, never in the constructor, so that a
    /// derived model has set its own fields first.
    /// </summary>
    internal abstract class ChooseRenderersModel : INotifyPropertyChanged
    {
        private ObservableCollection<ChooseRendererModel> renderers;
        private ChooseRendererModel selectedRenderer;
        private bool validating;

        /// <summary> The items the renderers are for; validation checks the extensions against them. </summary>
        public virtual IList<Wrappers.ProjectItem> ProjectItems
        {
            get { return new Wrappers.ProjectItem[0]; }
        }

        /// <summary> Finds what the renderer's class says about itself; throws with the reason when it cannot. </summary>
        public abstract RendererTypesLoader.RenderTypeInfo GetTypeInfo(RgenAttachedRenderer renderer);

        /// <summary> The rows the list starts with. </summary>
        protected abstract IEnumerable<ChooseRendererModel.ConstructorInfo> GetRenderers();

        public ObservableCollection<ChooseRendererModel> Renderers
        {
            get
            {
                if (renderers == null)
                {
                    renderers = new ObservableCollection<ChooseRendererModel>();
                    foreach (var info in GetRenderers())
                    {
                        Add(new ChooseRendererModel(this, info));
                    }
                    renderers.CollectionChanged += Renderers_CollectionChanged;
                }
                return renderers;
            }
        }

        private void Add(ChooseRendererModel renderer)
        {
            renderer.PropertyChanged += Renderer_PropertyChanged;
            renderers.Add(renderer);
        }

        private void Renderers_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (ChooseRendererModel renderer in e.OldItems ?? new ChooseRendererModel[0])
            {
                renderer.PropertyChanged -= Renderer_PropertyChanged;
            }
            foreach (ChooseRendererModel renderer in e.NewItems ?? new ChooseRendererModel[0])
            {
                renderer.PropertyChanged -= Renderer_PropertyChanged;
                renderer.PropertyChanged += Renderer_PropertyChanged;
            }
            // Positions decide which rows may leave the extension empty and which duplicate another.
            ValidateAll(null);
        }

        private void Renderer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsValid")
            {
                ValidateAll(sender);
            }
        }

        public ChooseRendererModel SelectedRenderer
        {
            get { return selectedRenderer; }
            set
            {
                selectedRenderer = value;
                OnPropertyChanged("SelectedRenderer");
                OnPropertyChanged("IsValid");
                OnPropertyChanged("ValidationMessage");
            }
        }

        /// <summary> True when each row is checked on its own: no rules between the rows nor against the items. </summary>
        public bool IndividualValidationOnly { get; protected set; }

        /// <summary> True when there is at least one row and every row is valid. </summary>
        public virtual bool IsValid
        {
            get { return Renderers.Count > 0 && Renderers.All(r => r.IsValid); }
        }

        /// <summary> What keeps the list from being valid, a line per invalid row. </summary>
        public virtual string ValidationMessage
        {
            get
            {
                if (Renderers.Count == 0)
                {
                    return "No renderer chosen";
                }
                return string.Join(Environment.NewLine, Renderers.Where(r => !r.IsValid).Select(r => string.Format("{0}. {1}: {2}", Renderers.IndexOf(r) + 1, r.DisplayText, string.Join("; ", r.ValidationErrors))));
            }
        }

        /// <summary>
        /// Raises the validation of every row but <paramref name="sender"/> (which has raised its own), since a row's
        /// validity depends on the others, then the list's.
        /// </summary>
        public void ValidateAll(object sender)
        {
            if (validating)
            {
                return;
            }
            validating = true;
            try
            {
                foreach (var renderer in Renderers.Where(r => r != sender))
                {
                    renderer.OnValidationPropertiesChanged();
                }
            }
            finally
            {
                validating = false;
            }
            OnPropertyChanged("IsValid");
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

        /// <summary> A renderer class found in a project of the solution, with that project's path relative to the solution. </summary>
        internal class RenderTypeInfoModel
        {
            public RenderTypeInfoModel(RendererTypesLoader.RenderTypeInfo typeInfo, string projectPath)
            {
                TypeInfo = typeInfo;
                ProjectPath = projectPath;
            }

            public RendererTypesLoader.RenderTypeInfo TypeInfo { get; private set; }

            public string ProjectPath { get; private set; }
        }
    }
}
