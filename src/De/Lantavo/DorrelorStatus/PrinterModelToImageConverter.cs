/*
 * Maps a printer model string to a printer picture held as an application resource. It drops the
 * first four characters of the model and can append "D" for the dark variant. Failures while
 * creating the image are swallowed and yield null, as does any value that is not a string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace De.Lantavo.DorrelorStatus
{
    public class PrinterModelToImageConverter : IValueConverter
    {
        /// <summary>
        /// Converts the printer model to the DORRELOR printer image
        /// </summary>
        /// <param name="value">this parameter will be converted</param>
        /// <param name="targetType">type of the resulting object</param>
        /// <param name="parameter">defines whether it is the black view</param>
        /// <param name="culture">culture of the parameter</param>
        /// <returns>Returns the image path as object that represents the printer model</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is string)
            {
                bool darkmode = false;
                // Only a boxed bool switches on dark mode. A XAML ConverterParameter written as
                // the text "True" arrives as a string and leaves darkmode false.
                if (parameter != null && parameter is bool)
                {
                    darkmode = (bool)parameter;
                }
                // For example, a model "ABCD600" becomes Images/600.png, or Images/600D.png in
                // dark mode.
                string path = "/DORRELOR Status;component/Images/" + (value as string).Substring(4);
                if (darkmode)
                {
                    path = path + "D";
                }
                path = path + ".png";
                var uri = new Uri(path, UriKind.Relative);
                System.Windows.Media.Imaging.BitmapImage image = null;
                // Any exception from creating the BitmapImage is caught, so the binding receives
                // null instead of failing.
                try
                {
                    image = new System.Windows.Media.Imaging.BitmapImage(uri);


                }
                catch (Exception)
                {

                }
                return image; ;
            }

            return null;
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        /// <param name="value">should be converted back</param>
        /// <param name="targetType">type of the value</param>
        /// <param name="parameter">not used</param>
        /// <param name="culture">culture of the value</param>
        /// <returns>Throws always a NotImplementedException</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
