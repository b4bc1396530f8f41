/*
 * Converts a boolean to a Visibility with the sense inverted: true collapses the element and false
 * shows it. ConvertBack turns any Visibility other than Visible back into true.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace Jalrovel.Reegenerator.VsPackage.UI

{
	class BooleanNegatedToVisibilityConverter : IValueConverter
	{
		object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			bool vis = false;

			// A nullable bool without a value, null, or any other type leaves vis false, so the
			// element stays Visible.
			if (value is bool)
			{
				vis = (bool)value;
			}
			else if (value is bool?)
			{
				bool? val = (bool?)value;
				vis = val.GetValueOrDefault(false);
			}

			return vis ? Visibility.Collapsed : Visibility.Visible;
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value is Visibility ? ((Visibility)value) != Visibility.Visible : false;
		}
	}
}
