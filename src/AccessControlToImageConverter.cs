/*
 * Turns a BlobContainer into an image for data binding. A private container gets privcontainer.jpg
 * and any other access level gets pubcontainer.jpg; both load from relative URIs. Conversion back
 * is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Samples.ServiceHosting.StorageClient;
using System.Windows.Media.Imaging;

namespace BlobExplorer
{
    public class AccessControlToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only an ImageSource target with a BlobContainer value, or a subclass, is converted;
            // every other combination returns null.
            if ((targetType == typeof(ImageSource)) && (typeof(BlobContainer).IsAssignableFrom(value.GetType())))
            {
                string uriString = null;
                if (((BlobContainer)value).GetContainerAccessControl() == ContainerAccessControl.Private)
                {
                    uriString = @"privcontainer.jpg";
                }
                else
                {
                    uriString = "pubcontainer.jpg";
                }

                return new BitmapImage(new Uri(uriString, UriKind.Relative));
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
