/*
 * Turns an image file name into a bitmap for data binding, loading the file from the Images folder
 * beside the executing assembly.
 */
using System;
using System.Windows.Data;
namespace Intel.ConformanceApps.PVT {
    [ValueConversion(typeof(string), typeof(System.Windows.Media.Imaging.BitmapImage))]
    public class StringNameToImageConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // An empty name produces null, so no image is shown.
            if (value.ToString().Length > 0) {
                var imageBytes = ImageHelper.BufferFromUri(
                    String.Format("{0}/{1}/{2}", System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "/Images/", value.ToString()));
                var ms = new System.IO.MemoryStream(imageBytes);

                var bi3 = new System.Windows.Media.Imaging.BitmapImage();
                bi3.BeginInit();
                bi3.StreamSource = ms;
                // The image is decoded at 40 pixels high, with the width scaled to keep its
                // proportions.
                bi3.DecodePixelHeight = 40;
                bi3.EndInit();
                return bi3;
            } else {
                return null;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new System.Exception("The method or operation is not implemented.");
        }
    }
}
