/*
 * Value converters for WPF bindings that turn bool, "Y"-flag strings, ints, decimal text,
 * Visibility and HorizontalAlignment values into visibility, bool, brush or alignment values. Each
 * Convert checks the runtime type first and falls back to a fixed default for any other type,
 * including null. Every ConvertBack throws a DorlenoException, so these converters only work in
 * one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Dorleno
{
    /*----------------------------------------------------------------------------Converters--------------------------------------------------------------*/

    public class BoolToVHConverter : IValueConverter
    {
        /// <summary>
        /// true gives Visible. false, null or any non-bool value gives Hidden, so the element keeps
        /// its layout space.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                if ((bool)value == true) { return Visibility.Visible; } else { return Visibility.Hidden; };
            }

            return Visibility.Hidden;
        }

        /// <summary>
        /// Throws on every call, so this converter cannot be used in a binding that writes back to
        /// its source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new DorlenoException("The method or operation is not implemented.");
        }
    }

    public class BoolToVCConverter : IValueConverter
    {
        /// <summary>
        /// Same as BoolToVHConverter except that the negative result is Collapsed, so the element
        /// gives up its layout space.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                if ((bool)value == true) { return Visibility.Visible; } else { return Visibility.Collapsed; };
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new DorlenoException("The method or operation is not implemented.");
        }
    }

    public class YesNoToVCConverter : IValueConverter
    {
        /// <summary>
        /// Only the exact, case-sensitive string "Y" shows the element. "y", "N", an empty string,
        /// null and non-strings all collapse it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                if (!string.IsNullOrEmpty((string)value))
                {
                    if ((string)value == "Y") { return Visibility.Visible; } else { return Visibility.Collapsed; }
                }
            }

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new DorlenoException("The method or operation is not implemented.");
        }
    }

    public class YesNoToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Reads a "Y" flag as bool. The match is exact and case-sensitive, so anything other than
        /// "Y" is false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                if (!string.IsNullOrEmpty((string)value))
                {
                    if ((string)value == "Y") { return true; } else { return false; }
                }
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new DorlenoException("The method or operation is not implemented.");
        }
    }

    public class NotVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Inverts visibility. Visible becomes Hidden, and both Hidden and Collapsed become
        /// Visible. A value that is not a Visibility gives Hidden.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Visibility)
            {
                if ((Visibility)value == Visibility.Visible) { return Visibility.Hidden; } else { return Visibility.Visible; }
            }

            return Visibility.Hidden;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new DorlenoException("The method or operation is not implemented.");
        }
    }

    public class ReverseAlignmentConverter : IValueConverter
    {
        /// <summary>
        /// Mirrors Left and Right and keeps Center. Stretch and non-alignment values fall through
        /// to Right.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is HorizontalAlignment)
            {
                if ((HorizontalAlignment)value == HorizontalAlignment.Left) { return HorizontalAlignment.Right; }
                if ((HorizontalAlignment)value == HorizontalAlignment.Right) { return HorizontalAlignment.Left; }
                if ((HorizontalAlignment)value == HorizontalAlignment.Center) { return HorizontalAlignment.Center; }
            }

            return HorizontalAlignment.Right;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new DorlenoException("The method or operation is not implemented.");
        }
    }

    public class IntToBooleanConverter : IValueConverter
    {
        /// <summary>
        /// Only a positive int is true. Zero, negatives, other numeric types such as long or
        /// decimal, and null are false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                if ((int)value > 0) { return true; } else { return false; }
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new DorlenoException("The method or operation is not implemented.");
        }
    }

    public class DecimalStringToBrushConverter : IValueConverter
    {
        /// <summary>
        /// Parsing uses decimal.TryParse with the current culture, not the culture argument. Zero
        /// and positive values take Settings.Global.LabelBrush. Negative, unparseable and
        /// non-string values take OrangeRed.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is string)
            {
                decimal N = 0;

                if (decimal.TryParse((string)value, out N))
                {
                    if (N >= 0) { return Settings.Global.LabelBrush; } else { return Brushes.OrangeRed; }
                }
            }

            return Brushes.OrangeRed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new DorlenoException("The method or operation is not implemented.");
        }
    }

    /// <summary>
    /// Inverted: a positive int collapses the element and zero or a negative shows it. A non-int
    /// value is treated like zero and shows it.
    /// </summary>
    public class IntToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                if ((int)value > 0) { return Visibility.Collapsed; } else { return Visibility.Visible; }
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new DorlenoException("The method or operation is not implemented.");
        }
    }
}
