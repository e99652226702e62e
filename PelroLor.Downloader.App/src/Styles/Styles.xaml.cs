/*
 * A one-way XAML value converter that picks between two styles set in markup, depending on whether
 * the bound value is true.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Data;
using System;

namespace PelroLor.Downloader.App.Styles;

public class BooleanStyleConverter : IValueConverter
{
    public Style StyleIfTrue { get; set; }
    public Style StyleIfFalse { get; set; }

    public object Convert(object value, Type targetType, object parameter, string language)
    {
        // A null value or any value that is not a bool gets StyleIfFalse.
        return value is bool && (bool)value ? StyleIfTrue : StyleIfFalse;
    }

    public object ConvertBack(object value, Type targetType, object parameter, string language)
    {
        // Throwing here means the converter only works in one-way bindings.
        throw new NotSupportedException();
    }
}
