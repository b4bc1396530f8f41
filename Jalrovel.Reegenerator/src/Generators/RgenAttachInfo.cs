namespace Jalrovel.Reegenerator.Generators
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Xml.Serialization;
    using Jalrovel.Reegenerator.DynamicCode;

    /// <summary> When the renderers attached to an item run. The values are stored; keep their order. </summary>
    public enum ExecutionTrigger
    {
        /// <summary> Through the item's custom tool, RgenRenderer. </summary>
        CustomTool,

        /// <summary> When the item is saved in the editor. </summary>
        Save,

        /// <summary> When the item's project is built in Visual Studio. </summary>
        Build,

        /// <summary> Manually: the Run command or the renderers manager. </summary>
        Reegenerate,
    }

    /// <summary> What the Item of an attached renderer names: where the renderer's assembly comes from. </summary>
    public enum ItemChoiceType
    {
        /// <summary> An assembly by its name, as the GAC knows it. </summary>
        AssemblyName,

        /// <summary> An assembly file. </summary>
        AssemblyPath,

        /// <summary> A project of the solution by unique name; built when the renderer runs. </summary>
        ProjectName,

        /// <summary> A project of the solution by path; built when the renderer runs. </summary>
        ProjectPath,

        /// <summary> A template relative to the item. </summary>
        TemplatePath,
    }

    /// <summary> The renderers attached to a project item and when they run. </summary>
    [Serializable]
    [XmlRoot("RgenAttachInfo")]
    public class RgenAttachInfo
    {
        public RgenAttachInfo()
        {
            IsEnabled = true;
        }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool IsEnabled { get; set; }

        [XmlAttribute]
        public ExecutionTrigger ExecutionTrigger { get; set; }

        /// <summary> The custom tool the item had before RgenRenderer took its place. </summary>
        [XmlAttribute]
        public string OldCustomTool { get; set; }

        [XmlElement("AttachedRenderer")]
        public List<RgenAttachedRenderer> AttachedRenderers { get; set; }
    }

    /// <summary> One renderer attached to an item: its class, where it comes from, its output's extension and property values. </summary>
    [Serializable]
    public class RgenAttachedRenderer
    {
        public RgenAttachedRenderer()
        {
            IsEnabled = true;
        }

        [XmlAttribute]
        public string ClassName { get; set; }

        [XmlElement("AssemblyName", typeof(string))]
        [XmlElement("AssemblyPath", typeof(string))]
        [XmlElement("ProjectName", typeof(string))]
        [XmlElement("ProjectPath", typeof(string))]
        [XmlElement("TemplatePath", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item { get; set; }

        [XmlIgnore]
        public ItemChoiceType ItemElementName { get; set; }

        /// <summary> The extension of the renderer's output; empty for the first renderer, whose output is the designer file. </summary>
        [XmlAttribute]
        public string Extension { get; set; }

        [XmlAttribute]
        [DefaultValue(true)]
        public bool IsEnabled { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool RequiresGlobalServices { get; set; }

        [XmlElement("Property")]
        public List<RgenAttachedRendererProperty> Properties { get; set; }

        /// <summary> A copy of the renderer, its properties copied too. </summary>
        public static RgenAttachedRenderer Clone(RgenAttachedRenderer renderer)
        {
            if (renderer == null)
            {
                return null;
            }
            var clone = (RgenAttachedRenderer)renderer.MemberwiseClone();
            clone.Properties = renderer.Properties == null ? null : renderer.Properties.Select(p => new RgenAttachedRendererProperty { Name = p.Name, Value = p.Value }).ToList();
            return clone;
        }

        /// <summary> Takes what the renderer's type says: its extension when none is set, and a value for each of its properties. </summary>
        public void SetValues(RendererTypesLoader.RenderTypeInfo typeInfo)
        {
            if (typeInfo == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(Extension))
            {
                Extension = typeInfo.DefaultExtension;
            }
            RequiresGlobalServices = typeInfo.RequiresGlobalServices;
            var properties = Properties ?? new List<RgenAttachedRendererProperty>();
            Properties = typeInfo.Properties.Select(p => properties.FirstOrDefault(a => a.Name == p.Name)
                                                          ?? new RgenAttachedRendererProperty { Name = p.Name, ValueAsObject = p.DefaultValue }).ToList();
        }
    }

    /// <summary> The value given to one property of a renderer. Two are equal when name and value are. </summary>
    [Serializable]
    public class RgenAttachedRendererProperty
    {
        private object valueAsObject;

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }

        /// <summary> The value as an object: the one set, else the stored text. Setting it stores its text. </summary>
        [XmlIgnore]
        public object ValueAsObject
        {
            get { return valueAsObject ?? Value; }
            set
            {
                valueAsObject = value;
                Value = value == null ? null : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as RgenAttachedRendererProperty;
            return other != null && Name == other.Name && Value == other.Value;
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).GetHashCode() ^ (Value ?? string.Empty).GetHashCode();
        }
    }
}
