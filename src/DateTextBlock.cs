/*
 * Displays an optional date as text, formatted and coloured from global settings. Date, DateFormat
 * and Holiday all send changes to one shared callback, which rebuilds Text, Foreground and ToolTip
 * from the current values. The constructor binds DateFormat and Holiday to Settings.Global, so the
 * display takes its format and holiday from there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Dorleno;

public class DateTextBlock : TextBlock
{
    public static DependencyProperty DateProperty = DependencyProperty.Register("Date", typeof(DateTime?), typeof(DateTextBlock), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnPropertyChanged));

    public static DependencyProperty DateFormatProperty = DependencyProperty.Register("DateFormat", typeof(string), typeof(DateTextBlock), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, OnPropertyChanged));

	/// <summary>
	/// The default is read from Settings.Global once, when the type is initialised.
	/// </summary>
	public static DependencyProperty HolidayProperty = DependencyProperty.Register("Holiday", typeof(DayOfWeek), typeof(DateTextBlock), new FrameworkPropertyMetadata(Settings.Global.Holiday, FrameworkPropertyMetadataOptions.AffectsRender, OnPropertyChanged));

	private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
        var txtBlock = obj as DateTextBlock;
		if(txtBlock != null)
		{
			// A null Date clears the text and tooltip but leaves Foreground as last set.
			if (txtBlock.Date != null)
			{
				// With the default empty format, DateTime.ToString uses the general "G" pattern.
				txtBlock.Text = txtBlock.Date.Value.ToString(txtBlock.DateFormat);
                // Compares against Settings.Global.Holiday. If that is Sunday and Date falls on a
                // Sunday, the text turns red; otherwise it uses AllColors.GeneralHighlight.
                txtBlock.Foreground = (txtBlock.Date.Value.DayOfWeek == Settings.Global.Holiday) ? System.Windows.Media.Brushes.Red : (System.Windows.Media.Brush)(AllColors.GeneralHighlight);
				txtBlock.ToolTip = txtBlock.Date.Value.DayOfWeek.ToString() + ", " + txtBlock.Date.Value.ToLongDateString();
			}
			else
			{
				txtBlock.Text = "";
				txtBlock.ToolTip = null;
			}
		}
    }

	public DateTime? Date
    {
        get { return (DateTime?)GetValue(DateProperty); }
        set { SetValue(DateProperty, value); }
    }

    public string DateFormat
    {
        get { return (string)GetValue(DateFormatProperty); }
        set { SetValue(DateFormatProperty, value); }
    }

	public DayOfWeek Holiday
	{
		get { return (DayOfWeek)GetValue(HolidayProperty); }
		set { SetValue(HolidayProperty, value); }
	}

	public DateTextBlock()
	{
		System.Windows.Data.Binding binding = new ()
		{
			Path = new PropertyPath("DateFormatString"),
			Source = Settings.Global,
		};
		SetBinding(DateFormatProperty, binding);
		System.Windows.Data.Binding holidayBinding = new ()
		{
			Path = new PropertyPath("Holiday"),
			Source = Settings.Global,
		};
		SetBinding(HolidayProperty, holidayBinding);
	}

}
