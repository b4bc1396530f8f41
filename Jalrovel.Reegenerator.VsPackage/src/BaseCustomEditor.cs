namespace Jalrovel.Reegenerator.VsPackage
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;

    /// <summary>
    /// Base of the options page's "..." editors: a click hands the property and its value to <see cref="OnEdit"/>.
    /// </summary>
    internal abstract class BaseCustomEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            return OnEdit(context == null ? null : context.PropertyDescriptor, value);
        }

        /// <summary> Does the editor's work and gives the property's new value. </summary>
        protected abstract object OnEdit(PropertyDescriptor propertyDescriptor, object value);
    }
}
