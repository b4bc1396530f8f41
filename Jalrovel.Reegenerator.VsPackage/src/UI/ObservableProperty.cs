using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Jalrovel.Reegenerator.DynamicCode;
using Jalrovel.Reegenerator.Generators;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
    /// <summary> The editable properties of a renderer row. </summary>
    internal class ObservableProperties : ObservableCollection<ObservableProperty>
    {
        public ObservableProperties(IEnumerable<ObservableProperty> properties)
            : base(properties)
        {
        }
    }

    /// <summary>
    /// One property of a renderer row: what the renderer's type says of it, and the value given to it, kept in
    /// <see cref="RendererProperty"/>.
    /// </summary>
    internal class ObservableProperty : INotifyPropertyChanged
    {
        public ObservableProperty(ChooseRendererModel owner, RendererTypesLoader.RenderTypeInfo.Property typeInfoProperty, object value)
        {
            Owner = owner;
            TypeInfoProperty = typeInfoProperty;
            RendererProperty = new RgenAttachedRendererProperty { Name = typeInfoProperty.Name, ValueAsObject = value };
        }

        /// <summary> True when the property has no default, so that it needs a value, and has none. </summary>
        internal static bool IsUnspecified(RendererTypesLoader.RenderTypeInfo.Property property, object value)
        {
            return property.MustBeSpecified && (value == null || string.IsNullOrEmpty(value.ToString()));
        }

        public ChooseRendererModel Owner { get; private set; }

        public RendererTypesLoader.RenderTypeInfo.Property TypeInfoProperty { get; private set; }

        public RgenAttachedRendererProperty RendererProperty { get; private set; }

        public string Name
        {
            get { return TypeInfoProperty.Name; }
        }

        public string Description
        {
            get { return TypeInfoProperty.Description; }
        }

        /// <summary> The values the property takes, when it takes one of a list. </summary>
        public IEnumerable<string> Values
        {
            get { return (TypeInfoProperty.ValuesList ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(v => v.Trim()); }
        }

        public object Value
        {
            get { return RendererProperty.ValueAsObject; }
            set
            {
                RendererProperty.ValueAsObject = value;
                OnPropertyChanged("Value");
                OnPropertyChanged("IsValid");
                OnPropertyChanged("ValidationErrors");
            }
        }

        public bool IsValid
        {
            get { return !ValidationErrors.Any(); }
        }

        public IEnumerable<string> ValidationErrors
        {
            get
            {
                if (IsUnspecified(TypeInfoProperty, Value))
                {
                    yield return string.Format("{0} must be specified", Name);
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
