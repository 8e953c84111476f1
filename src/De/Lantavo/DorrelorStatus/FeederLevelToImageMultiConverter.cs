/*
 * Picks the media-level icon for a feeder from three bound values: the fill level in percent, the
 * feeder type and the media size. Roll feeders whose width is zero, and cut-sheet or single-sheet
 * feeders whose area is zero, get the Media-2 icon. Otherwise the level chooses a numbered icon,
 * and anything at or above 100 is shown as Media100. The result is a BitmapImage built from a
 * relative resource path, and ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using De.Lantavo.Common.Model;

namespace De.Lantavo.DorrelorStatus
{
    public class FeederLevelToImageMultiConverter : IMultiValueConverter
    {
        /// <summary>
        /// Convert the feeder level as int in percent with the feeder type to our image representation
        /// </summary>
        /// <param name="values">array of object that contain first the feeder level as int in percent and the feeder type</param>
        /// <param name="targetType">type of the resulting object</param>
        /// <param name="parameter">not used</param>
        /// <param name="culture">culture of the values</param>
        /// <returns>Bitmap image that contain the feeder level as image</returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // All three values must be present and of the expected types. Any other object in a
            // slot, such as an unset binding value, makes the `as` casts yield null, and the
            // converter then returns null instead of an image.
            if ((values != null) && values.Length >=3 && ((values[0] as int?) != null) && ((values[1] as LantavoFeederType?) != null) && ((values[2] as LantavoMillimeterSize) != null))
            {
                int medialevel = (int)values[0];
                LantavoFeederType feedertype = (LantavoFeederType)values[1];
                LantavoMillimeterSize size = (LantavoMillimeterSize)values[2];


                string path = string.Empty;
                
                switch (feedertype)
                {
                     case LantavoFeederType.Roll:
                        {
                            // Roll media is judged by width alone, whereas the sheet feeders below
                            // are judged by area.
                            if (size.Width == 0.0)
                            {
                                path = "/DORRELOR Status;component/Images/Media-2.png";

                            }
                            else
                            {
                                // Levels above 100 are clamped to the full icon, so a reported 130
                                // still maps to Media100.png.
                                if (medialevel >= 100)
                                {
                                    path = "/DORRELOR Status;component/Images/Media100.png";                                   
                                }
                                else
                                {
                                    // The level is appended as plain digits, so 45 gives
                                    // Media45.png. A level of -2 gives Media-2.png, the same icon
                                    // used when the media size is zero.
                                    path = "/DORRELOR Status;component/Images/Media" + medialevel.ToString() + ".png";

                                }
                            }
                                break;
                        }

                    case LantavoFeederType.Cutsheet:
                    case LantavoFeederType.SingleSheet:
                        {
                            if (size.Area == 0.0)
                            {
                                path = "/DORRELOR Status;component/Images/Media-2.png";
                               
                            }
                            else
                            {
                                if (medialevel >= 100)
                                {
                                    path = "/DORRELOR Status;component/Images/Media100.png";
                                }
                                else
                                {
                                    path = "/DORRELOR Status;component/Images/Media" + medialevel.ToString() + ".png";
                                    
                                }
                            }
                            break;
                        }
                    default:
                        {
                            // Other feeder types have no picture.
                            return null;
                        }
                }

                // The path uses the WPF "/assembly;component/path" form, so the image is loaded
                // from the resources of the DORRELOR Status assembly rather than from disk.
                var uri =  new Uri(path, UriKind.Relative);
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
        /// <returns>Throws always a NotImplementedException</returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
