/*
 * Chooses the toner icon for one colorant from its level, colour and state. The state can override
 * the level: ok and overbooking force the full icon (100), low forces -2, and any other state
 * keeps the reported level. The colour adds a one-letter suffix. The final path is Toner + letter
 * + level + .png, loaded as a BitmapImage from the application resources.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using De.Lantavo.Common.Model;

namespace De.Lantavo.DorrelorStatus
{
    public class TonerLevelToImageMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Converts the tonercolor and tonerstate to the toner icons
        /// </summary>
        /// <param name="values">values[0] is the tonerlevel values[1] is the colorant color and values[2] is the tonerstate</param>
        /// <param name="targetType">type of the resulting object</param>
        /// <param name="parameter">not used</param>
        /// <param name="culture">culture of the values</param>
        /// <returns>Returns image object</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns null unless all three slots hold the expected boxed types, for example while
            // the bindings are still unset.
            if ((values != null) && values.Length >= 3 && ((values[0] as int?) != null) && ((values[1] as LantavoColorantColor?) != null) && (values[2] as LantavoTonerState?) != null)
            {
                int tonerlevel = (int)values[0];
                LantavoColorantColor tonercolor = (LantavoColorantColor)values[1];
                LantavoTonerState tonerstate = (LantavoTonerState)values[2];
                // Unlike the feeder converter, there is no clamping here. Black at 120 in a state
                // that falls to the default branch gives TonerK120.png.
                switch (tonerstate)
                {
                    case LantavoTonerState.ok:
                        tonerlevel = 100;
                        break;
                    case LantavoTonerState.low:
                        // Low toner always shows the -2 icon, whatever the measured level.
                        tonerlevel = -2;
                        break;
                    case LantavoTonerState.overbooking:
                        tonerlevel = 100;
                        break;
                    default:
                        break;
                }
                string path = "/DORRELOR Status;component/Images/Toner";
                // Black, Cyan, Magenta and Yellow append K, C, M and Y. Any other colorant appends
                // no letter, giving paths such as Toner100.png.
                switch (tonercolor)
                {
                    case LantavoColorantColor.Black:
                        {
                            path = path + "K";
                            break;
                        }
                    case LantavoColorantColor.Cyan:
                        {
                            path = path + "C";
                            break;
                        }
                    case LantavoColorantColor.Magenta:
                        {
                            path = path + "M";
                            break;
                        }
                    case LantavoColorantColor.Yellow:
                        {
                            path = path + "Y";
                            break;
                        }
                    default:
                        break;
                }

                // Worked example: Cyan in state low gives /DORRELOR
                // Status;component/Images/TonerC-2.png. Black at 37 in a state that keeps the
                // level gives TonerK37.png.
                path = path + tonerlevel.ToString();
                path = path + ".png";

                var uri = new Uri(path, UriKind.Relative);
                return new System.Windows.Media.Imaging.BitmapImage(uri);
            }

            return null;
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="value">object that should be converted</param>
        /// <param name="targetTypes">types of resulting objects</param>
        /// <param name="parameter">value that defines also the image</param>
        /// <param name="culture">culture for the conversion</param>
        /// <returns>Throws a NotImplementedException</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
