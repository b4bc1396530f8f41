using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace Jalrovel.Reegenerator.VsPackage.UI
{
    /// <summary>
    /// Converter for a renderer property that takes one of a fixed list of values (its ValuesList):
    /// the property grid offers the list in a drop-down and accepts nothing else.
    /// </summary>
    public class ValuesEnumConverter : TypeConverter
    {
        private readonly List<string> _values;

        public ValuesEnumConverter(List<string> values)
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            _values = values;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            return new StandardValuesCollection(_values);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Gives the list's entry matching the text (case ignored); any other text is refused.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
            {
                return base.ConvertFrom(context, culture, value);
            }
            string match = _values.Find(v => string.Equals(v, text.Trim(), StringComparison.OrdinalIgnoreCase));
            if (match == null)
            {
                throw new FormatException(string.Format("'{0}' is not one of: {1}.", text, string.Join(", ", _values)));
            }
            return match;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return value == null ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
