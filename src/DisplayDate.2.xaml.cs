/*
 * Shows a nullable date as separate year, month, day and weekday texts. Setting Date, directly or
 * through a two-way binding, triggers a redraw, and all four parts are coloured red when the
 * weekday is the configured holiday.
 */
namespace Dorleno
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;

	public partial class DisplayDate : UserControl
	{
		public static readonly DependencyProperty DateProperty;

		static DisplayDate()
		{
			var MD = new FrameworkPropertyMetadata(null,FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,OnDateChanged);
			DateProperty = DependencyProperty.Register("Date", typeof(DateTime?),typeof(DisplayDate),MD);
		}

		public DateTime? Date
		{
			get {return (DateTime?)this.GetValue(DateProperty);}
			set {this.SetValue(DateProperty,value);}
		}

		private static void OnDateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var DD = obj as DisplayDate;
			// A null date leaves the previously drawn text in place.
			if(DD.Date!=null)
				DD.DrawDate();
		}

		public DisplayDate()
		{
			this.InitializeComponent();
		}

		public void DrawDate()
		{
			var ColorBrush = this.Date.Value.DayOfWeek == Settings.Global.Holiday ? Brushes.Red : Brushes.DarkCyan;
			this.Year.Foreground = ColorBrush;
			this.Year.Text = this.Date.Value.Year.ToString();
			this.Month.Foreground = ColorBrush;
			this.Month.Text = this.Date.Value.GetMonthName().ToUpper();
			this.Day.Foreground = ColorBrush;
			this.Day.Text = this.Date.Value.Day.ToString();
			this.Week.Foreground = ColorBrush;
			// DayOfWeek.ToString gives the enum name, so the weekday shows as, for example,
			// "MONDAY" whatever the culture.
			this.Week.Text = this.Date.Value.DayOfWeek.ToString().ToUpper();
		}
	}
}
