/*
 * A tile for one Document, taken from DataContext. Its visibility follows a global bitmask of
 * selected document types. Clicking the icon fills the start page's count panel with document
 * counts and amounts for successive periods. Clicking elsewhere updates the notice and selects
 * that document type's transactions through FullMode, which must be assigned before any click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading.Tasks;

namespace Dorleno
{
	/// <summary>
	/// Interaction logic for DocBox.xaml
	/// </summary>
	public partial class DocBox : UserControl
	{
		public static readonly DependencyProperty DocSelBitProperty;

		public FullMode FullMode;

		/// <summary>
		/// Passed to every AddText call that builds the count panel.
		/// </summary>
		private System.Windows.Media.FontFamily F = new System.Windows.Media.FontFamily(Settings.MenuFontName);

		static DocBox()
		{
			var MD = new FrameworkPropertyMetadata(0,FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,OnShowBitChanged);
			DocSelBitProperty = DependencyProperty.Register("DocSelBit", typeof(int),typeof(DocBox),MD);
		}

		public int DocSelBit
		{
			get {return (int)this.GetValue(DocSelBitProperty);}
			set {this.SetValue(DocSelBitProperty,value);}
		}

		private static void OnShowBitChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
		{
			var DB = obj as DocBox;
			// The new property value is not read; only the global mask is tested. For example,
			// mask 5 with document type 4 gives 4, so the box is shown, while type 2 gives 0, so
			// it collapses.
			if((Settings.Global.DocSelBits & (int)((Document)DB.DataContext).DocumentType) > 0)
				DB.Visibility = Visibility.Visible;
			else
				DB.Visibility = Visibility.Collapsed;
		}
		public DocBox()
		{
			this.InitializeComponent();
		}

		private void DocSelBox_MouseDown(object sender, MouseButtonEventArgs e)
		{
			if(e.OriginalSource is IconBox)
				GetCounts();
			else
			{
				Utility.UpdateNotice();
				this.FullMode.SelectTransactions(((Document)this.DataContext).DType, false);
			}
			e.Handled = true;
		}

		private async Task<bool> GetCounts()
		{
			bool Done = false;
			try
			{
				// The panel stays hidden until every period has loaded, and the icon shows a wait
				// animation in its own stroke colour meanwhile.
				this.FullMode.Board.StartPage.Counts.IsExpanded = false;
				this.FullMode.Board.StartPage.Counts.Visibility = Visibility.Collapsed;
				this.DocIcon.WaitColor = this.DocIcon.Stroke;
				this.DocIcon.IconType = IconType.Wait;
				this.DocIcon.StartWait();

				var Doc = (Document)this.DataContext;
				var T = this.FullMode.Board.StartPage.CountText;
				T.Inlines.Clear();
				T.AddText(Doc.Name+" ("+Doc.DType+")", FontStyles.Normal, FontWeights.ExtraLight, AllColors.LabelBrush, 18.0D, "Arial", this.F).AddLineBreak().
					AddText("Location : "+Settings.Global.LocationName, FontStyles.Normal, FontWeights.ExtraLight, AllColors.LabelBrush, 12.0D, "Arial", this.F);

				// Periods are queried in the order session, today, week, month, quarter, year.
				// Each query runs only when the previous one reported success in Item1. A failure
				// stops the chain, leaves the panel hidden and returns false. Item2 is the count,
				// Item3 the amount, and Item4 and Item5 are the period's start and end.
				var R = await DocumentUtility.GetCounts(Doc.ID, ReportDuration.Session);
				if(R.Item1)
				{
					// The session line shows the login time rather than a date from the result.
					AddText(T, "Current Session", Settings.LoggedIn.ToLongDateString()+" "+Settings.LoggedIn.ToLongTimeString(), R.Item2, R.Item3);
					R = await DocumentUtility.GetCounts(Doc.ID, ReportDuration.Today);
				}
				if(R.Item1)
				{
					AddText(T, "Today", R.Item4.ToString(Settings.Global.DateFormatString), R.Item2, R.Item3);
					R = await DocumentUtility.GetCounts(Doc.ID, ReportDuration.Week);
				}
				if(R.Item1)
				{
					AddText(T, "This Week", R.Item4.ToString(Settings.Global.DateFormatString)+" - "+R.Item5.ToString(Settings.Global.DateFormatString), R.Item2, R.Item3);
					R = await DocumentUtility.GetCounts(Doc.ID, ReportDuration.Month);
				}
				if(R.Item1)
				{
					AddText(T, "This Month", R.Item4.ToString(Settings.Global.DateFormatString)+" - "+R.Item5.ToString(Settings.Global.DateFormatString), R.Item2, R.Item3);
					R = await DocumentUtility.GetCounts(Doc.ID, ReportDuration.Quarter);
				}
				if(R.Item1)
				{
					AddText(T, "This Quarter", R.Item4.ToString(Settings.Global.DateFormatString)+" - "+R.Item5.ToString(Settings.Global.DateFormatString),
						R.Item2, R.Item3);
					R = await DocumentUtility.GetCounts(Doc.ID, ReportDuration.Year);
				}
				if(R.Item1)
				{
					AddText(T, "This Year", R.Item4.ToString(Settings.Global.DateFormatString)+" - "+R.Item5.ToString(Settings.Global.DateFormatString),
						R.Item2, R.Item3);
					// Only after the year period succeeds is the update time appended and the
					// panel expanded.
					T.AddLineBreak().AddLineBreak().AddText(Utility.GetUpdatedTime(), FontStyles.Normal, FontWeights.ExtraLight, AllColors.LabelBrush, 12.0D, "Arial", this.F);

					this.FullMode.Board.StartPage.Counts.Visibility = Visibility.Visible;
					this.FullMode.Board.StartPage.Counts.IsExpanded = true;
					Done = true;
				}
			}
			catch(System.Exception ex) {ExceptionMessage.ShowError(ex, "Count");}
			finally
			{
				// Restores the normal icon whether loading succeeded, stopped early or threw.
				this.DocIcon.StopWait();
				this.DocIcon.IconType = IconType.DocSel;
			}
			return Done;
		}

		/// <summary>
		/// Appends a caption in the highlight colour, followed by period, count and amount lines.
		/// The amount uses the "N" format, with group separators.
		/// </summary>
		public void AddText(TextBlock Tx, string Caption, string Period, int Count, decimal Amount)
		{
			Tx.AddLineBreak().AddLineBreak().
				AddText(Caption, FontStyles.Normal, FontWeights.Normal, Settings.Global.GeneralHighlight, 12.0D, "Arial", this.F).
				AddLineBreak().
				AddText(Period, FontStyles.Normal, FontWeights.ExtraLight, AllColors.LabelBrush, 12.0D, "Arial", this.F).
				AddLineBreak().
				AddText("Documents : "+Count.ToString(), FontStyles.Normal, FontWeights.ExtraLight, AllColors.LabelBrush, 12.0D, "Arial", this.F).
				AddLineBreak().
				AddText("Amount : "+Amount.ToString("N"), FontStyles.Normal, FontWeights.ExtraLight, AllColors.LabelBrush, 12.0D, "Arial", this.F);
		}
	}
}
