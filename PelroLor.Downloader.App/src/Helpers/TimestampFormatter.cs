/*
 * Turns protobuf Timestamp values into short date-time text for one-way UI bindings.
 */
using Timestamp = Google.Protobuf.WellKnownTypes.Timestamp;
using Microsoft.UI.Xaml.Data;
using System;

namespace PelroLor.Downloader.App.Helpers
{
    /// <summary>
    /// Value converter to format Timestamp fields for UI bindings
    /// </summary>
    public class TimestampFormatter : IValueConverter
    {
        /// <summary>
        /// ToDateTime gives a UTC DateTime, which "g" formats as the current culture's short date
        /// and short time, without seconds; a null value gives null.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, string language)
        {
            Timestamp? timestamp = value as Timestamp;
            if (value == null)
                return null;
            else
                return timestamp!.ToDateTime().ToString("g");
            
        }

        public object ConvertBack(object value, Type targetType, object parameter, string language)
        {
            throw new NotImplementedException();
        }
    }
}
