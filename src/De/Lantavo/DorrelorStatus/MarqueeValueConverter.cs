/*
 * Multi-binding converter that reads values[0] as margin and values[1] as text, both doubles, and
 * returns a horizontal offset; only the forward conversion is supported.
 */
using System;
using System.Windows.Data;

// This converter converts the titles in the printer list to scroll left

namespace De.Lantavo.DorrelorStatus
{
    public class MarqueeValueConverter : IMultiValueConverter
    {
        public object Convert(Object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var text = (double)values[1];
            var margin = (double)values[0];
            // Text wider than margin gives a negative offset covering the overflow plus 50 more:
            // text 300, margin 200 returns -150; otherwise 0. Both values must be boxed doubles or
            // the casts throw.
            if (text > margin)
            {
                return (((0 - (text - margin))) - 50);
            }
            return 0d;

        }
        public Object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
