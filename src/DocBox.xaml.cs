/*
 * Shows one document type as a box whose visibility follows a global bit mask. A click either
 * lists that type's transactions or fills the start page's counts panel. The DataContext must be a
 * Document, and FullMode must be set before any click. Counts are fetched period by period, from
 * the current session up to the year, and each query waits for the previous one to succeed.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno
{
    public partial class DocBox : UserControl
    {
        public static DependencyProperty DocSelBitProperty;
        static DocBox()
        {
            // The callback ignores the new value; a change only serves as a cue to recheck
            // visibility.
            FrameworkPropertyMetadata M = new FrameworkPropertyMetadata(0,
                FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(OnShowBitChanged));
            DocSelBitProperty = DependencyProperty.Register("DocSelBit", typeof(int), typeof(DocBox), M);
        }
        public int DocSelBit
        {
            get { return (int)GetValue(DocSelBitProperty); }
            set { SetValue(DocSelBitProperty, value); }
        }
        private static void OnShowBitChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DocBox DB = obj as DocBox;
            // Visible when the global mask shares any bit with the document type: mask 6 and type
            // 4 give 4, so the box is visible; type 1 gives 0, so it is collapsed.
            if ((Settings.Global.DocSelBits & (int)((Document)DB.DataContext).DocumentType) > 0)
            {
                DB.Visibility = Visibility.Visible;
            }
            else
            {
                DB.Visibility = Visibility.Collapsed;
            }
        }

        public FullMode FullMode;
        private FontFamily F = new(Settings.MenuFontName);
        public DocBox()
        {
            InitializeComponent();
        }

        private void DocSelBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A click on the icon starts the count query without awaiting it, and GetCounts
            // handles its own errors. Other clicks open the transaction list.
            if (e.OriginalSource is IconBox)
            {
                GetCounts();
            }
            else
            {
                Utility.UpdateNotice();
                FullMode.SelectTransactions(((Document)DataContext).DType, false);
            }

            // Marks the event handled so parent elements do not also react to the click.
            e.Handled = true;
        }
        private async Task<bool> GetCounts()
        {
            bool Done = false;
            try
            {
                // The panel is hidden first, so a half-built list is never shown; it reopens only
                // after all six periods load.
                FullMode.Board.StartPage.Counts.IsExpanded = false;
                FullMode.Board.StartPage.Counts.Visibility = Visibility.Collapsed;
                DocIcon.WaitColor = DocIcon.Stroke;
                DocIcon.IconType = IconType.Wait;
                DocIcon.StartWait();
                Document D = (Document)DataContext;
                TextBlock Tx = FullMode.Board.StartPage.CountText;
                Tx.Inlines.Clear();
                Tx.AddText(D.Name + " (" + D.DType + ")", FontStyles.Normal, FontWeights.ExtraLight, AllColors.LabelBrush, 18, "Arial", F).AddLineBreak().
                    AddText("Location : " + Settings.Global.LocationName, FontStyles.Normal, FontWeights.ExtraLight, AllColors.LabelBrush, 12, "Arial", F);

                // Item1 is success, Item2 the document count, Item3 the amount, and Item4 and
                // Item5 the period's start and end dates.
                var t = await DocumentUtility.GetCounts(D.ID, ReportDuration.Session);

                if (t.Item1)
                {
                    // The session period shows the login time instead of Item4.
                    AddText(Tx, "Current Session", Settings.LoggedIn.ToLongDateString() + " " + Settings.LoggedIn.ToLongTimeString(), t.Item2, t.Item3);
                    t = await DocumentUtility.GetCounts(D.ID, ReportDuration.Today);
                }

                // A failed period stops the chain: later periods are skipped, the text written so
                // far stays, and the panel remains collapsed with Done false.
                if (t.Item1)
                {
                    AddText(Tx, "Today", t.Item4.ToString(Settings.Global.DateFormatString), t.Item2, t.Item3);
                    t = await DocumentUtility.GetCounts(D.ID, ReportDuration.Week);
                }

                if (t.Item1)
                {
                    AddText(Tx, "This Week", t.Item4.ToString(Settings.Global.DateFormatString) + " - " + t.Item5.ToString(Settings.Global.DateFormatString),
                        t.Item2, t.Item3);
                    t = await DocumentUtility.GetCounts(D.ID, ReportDuration.Month);
                }

                if (t.Item1)
                {
                    AddText(Tx, "This Month", t.Item4.ToString(Settings.Global.DateFormatString) + " - " + t.Item5.ToString(Settings.Global.DateFormatString),
                        t.Item2, t.Item3);
                    t = await DocumentUtility.GetCounts(D.ID, ReportDuration.Quarter);
                }

                if (t.Item1)
                {
                    AddText(Tx, "This Quarter", t.Item4.ToString(Settings.Global.DateFormatString) + " - " + t.Item5.ToString(Settings.Global.DateFormatString),
                        t.Item2, t.Item3);
                    t = await DocumentUtility.GetCounts(D.ID, ReportDuration.Year);
                }

                if (t.Item1)
                {
                    AddText(Tx, "This Year", t.Item4.ToString(Settings.Global.DateFormatString) + " - " + t.Item5.ToString(Settings.Global.DateFormatString),
                        t.Item2, t.Item3);
                    Tx.AddLineBreak().AddLineBreak().AddText(Utility.GetUpdatedTime(), FontStyles.Normal, FontWeights.ExtraLight, AllColors.LabelBrush, 12, "Arial", F);
                    FullMode.Board.StartPage.Counts.Visibility = Visibility.Visible;
                    FullMode.Board.StartPage.Counts.IsExpanded = true;
                    // Done becomes true only when all six queries succeed.
                    Done = true;
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Count");
            }
            finally
            {
                // Runs on success, failure or exception, so the icon leaves its wait state.
                DocIcon.StopWait();
                DocIcon.IconType = IconType.DocSel;
            }

            return Done;
        }

        public void AddText(TextBlock Tx, string Caption, string Period, int Count, decimal Amount)
        {
            // Appends four lines after two line breaks: the caption in the highlight brush, then
            // period, count and amount. N formatting adds group separators, e.g. 12345.5 becomes
            // 12,345.50 under en-US.
            Tx.AddLineBreak().AddLineBreak().AddText(Caption, FontStyles.Normal, FontWeights.Normal, Settings.Global.GeneralHighlight, 12, "Arial", F).
                AddLineBreak().AddText(Period, FontStyles.Normal, FontWeights.ExtraLight, AllColors.LabelBrush, 12, "Arial", F).
                    AddLineBreak().AddText("Documents : " + Count.ToString(), FontStyles.Normal, FontWeights.ExtraLight, AllColors.LabelBrush, 12, "Arial", F).
                        AddLineBreak().AddText("Amount : " + Amount.ToString("N"), FontStyles.Normal, FontWeights.ExtraLight, AllColors.LabelBrush, 12, "Arial", F);
        }
    }
}
