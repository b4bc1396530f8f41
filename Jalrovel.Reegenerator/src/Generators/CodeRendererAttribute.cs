namespace Jalrovel.Reegenerator.Generators
{
    using System;

    /// <summary>
    /// What the Template directive of a template says about its renderer class: the name and description shown when
    /// renderers are picked, the extension of its output, whether it is hidden from the pickers and whether it needs
    /// Visual Studio's global services.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class CodeRendererAttribute : Attribute
    {
        public string DisplayName { get; set; }

        public string Description { get; set; }

        public string DefaultExtension { get; set; }

        public bool HideInDialog { get; set; }

        public bool RequiresGlobalServices { get; set; }
    }
}
