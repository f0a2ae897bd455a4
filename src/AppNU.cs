/*
 * Supplies three one-way WPF binding converters: two turn a bool into a Visibility, and one turns
 * a non-empty string into a Uri. Each ConvertBack throws a DorlenoException, so bindings that use
 * these converters must not write back to their source.
 */
using System.Windows;
using System;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Printing;
using System.Windows.Data;
using System.Globalization;
using Newtonsoft.Json.Linq;
using System.Text.Json.Nodes;
using System.Runtime.CompilerServices;

#pragma warning disable CS0067
namespace Dorleno
{
    public class VisibilityConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-bool value, including null, is treated like false and collapses the element,
            // which frees its layout space.
            if (value is bool)
            {
                if ((bool)value)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
            else
                return Visibility.Collapsed;
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new DorlenoException("The method or operation is not implemented.");
        }
    }

    public class ReverseVisibilityConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden, unlike Collapsed, keeps the element's layout space; true or any non-bool
            // value hides the element, and false shows it.
            if (value is bool)
            {
                if ((bool)value)
                    return Visibility.Hidden;
                else
                    return Visibility.Visible;
            }
            else
                return Visibility.Hidden;
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new DorlenoException("The method or operation is not implemented.");
        }
    }

    public class UriConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null or empty input yields null instead of a Uri; a string that is not an absolute
            // URI makes the Uri constructor throw.
            if (value is string && !string.IsNullOrEmpty((string)value))
                return new Uri((string)value);
            return null;
        }
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new DorlenoException("The method or operation is not implemented.");
        }
    }
}
