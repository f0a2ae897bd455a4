/*
 * Drives an overlay panel for editing reorder settings, either for one item or globally. InitBox
 * fills and shows the panel, the getters read back the formula, lead time, batch choice and
 * transaction letters, and Save or Cancel hide the panel after raising the bubbling ReOrder event.
 * Transaction types are stored as a string of letters from D to K, and each letter is tied to a
 * checkbox named "C" plus that letter. The Test button substitutes sample values into the formula
 * and evaluates it, so the user can check the formula before saving.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace Dorleno
{
    /// <summary>
    /// Interaction logic for ReOrderBox.xaml
    /// </summary>
    public partial class ReOrderBox : UserControl
    {
        public int Goods { get; set; }
        public string GoodsName { get; set; } = "";
        public bool IsCancelled { get; set; }
        public static readonly RoutedEvent ReOrderEvent = EventManager.RegisterRoutedEvent("ReOrder", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ReOrderBox));
        /// <summary>
        /// Save and Cancel both raise this one event. Handlers tell them apart by reading
        /// IsCancelled, which is set before the event is raised.
        /// </summary>
        public event RoutedEventHandler ReOrder
        {
            add { AddHandler(ReOrderEvent, value); }
            remove { RemoveHandler(ReOrderEvent, value); }
        }

        /// <summary>
        /// The letter at index a names the checkbox for the document at list position a.
        /// ValidSuffix holds only the letters for positions 3 to 10, which are the only letters a
        /// transaction string can contain.
        /// </summary>
        private string Sufiix = "ABCDEFGHIJK";
        private string ValidSuffix = "DEFGHIJK";

        public ReOrderBox()
        {
            InitializeComponent();
        }

        private void ReOrderBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Only documents with ID 4 to 11 relabel a checkbox, and the document's list position
            // picks the letter. For example, a document at position 3 labels checkbox "CD". This
            // handler also replaces the formula with the default, so SetFormula has to run after
            // the control has loaded.
            for (int a = 0; a < Settings.Documents.Count; a++)
            {
                if (Settings.Documents[a].ID >= 4 && Settings.Documents[a].ID <= 11)
                {
                    if ((MainPanel.FindName("C" + Sufiix.Substring(a, 1)) is CheckBox CControl))
                    {
                        CControl.Content = Settings.Documents[a].Name;
                    }
                }
            }
            Info.Text = "In addition to numerical digits\nand decimal point, a Reorder Level\nformula can contain the following\nsymbols.\n\nOperators : + - / * % ^\nLeft and right parentheses : ( )\nD : Average Daily Usage\nF : Seasonal Factor (0.50 for 50%)\nL : Lead Time\nS : Safety Level\n\nSample Values used for Formaula Test\nD : 100.000\nF : 0.85 (85%)\nL : 15 days\nS : 250.000";
            Formula.Text = "((D * F) * L) + S";
        }

        /// <summary>
        /// An empty item name means global settings. In that case the default lead time is shown
        /// and the item-or-batch choice is hidden; for a named item it is the reverse. Batch can be
        /// chosen only when IsBatched is true, and IsBatch decides which radio button starts
        /// checked.
        /// </summary>
        public void InitBox(int GId, string GName, bool IsBatch = false, bool IsBatched = false)
        {
            this.Goods = GId;
            this.GoodsName = GName;
            SetCaption(string.IsNullOrEmpty(GoodsName) ? "Global Settings" : "Item : " + GoodsName);
            DLCaption.Visibility = string.IsNullOrEmpty(GoodsName) ? Visibility.Visible : Visibility.Collapsed;
            DLeadTime.Visibility = string.IsNullOrEmpty(GoodsName) ? Visibility.Visible : Visibility.Collapsed;
            DLeadTime.OriginalAmount = Settings.DLeadTime;
            RBCaption.Visibility = string.IsNullOrEmpty(GoodsName) ? Visibility.Collapsed : Visibility.Visible;
            RBPanel.Visibility = string.IsNullOrEmpty(GoodsName) ? Visibility.Collapsed : Visibility.Visible;
            RItem.IsChecked = !IsBatch;
            RBatch.IsChecked = IsBatch;
            RBatch.IsEnabled = IsBatched;
            IsCancelled = false;
            this.Visibility = Visibility.Visible;
        }

        public void SetCaption(string CString)
        {
            Caption.Text = CString;
        }

        public void SetFormula(string FString)
        {
            Formula.Text = FString;
        }
        
        public string GetFormula() 
        { 
            // Returns the same trimmed, uppercased text that Test_Click evaluates.
            return Formula.Text.Trim().ToUpper(); 
        }

        public void SetTransactions(string TString)
        {
            for (int a = 0; a < ValidSuffix.Length; a++)
            {
                if ((MainPanel.FindName("C"+ ValidSuffix.Substring(a, 1)) is CheckBox CControl))
                {
                    // Checks each box whose letter appears anywhere in the string and clears the
                    // rest, so "DGK" checks CD, CG and CK and clears the other five.
                    CControl.IsChecked = TString.Contains(ValidSuffix.Substring(a, 1)) ? true : false;
                }
            }
        }

        public int GetLeadTime()
        {
            return (int)DLeadTime.Amount;
        }

        public bool IsBatch()
        {
            return (bool)RBatch.IsChecked;
        }
       
        public string GetTransactions()
        {
            string Transactions = "";
            // Letters are collected in the fixed order D to K, whatever order the boxes were
            // checked in, so checking CG and then CD returns "DG".
            for (int a = 0; a < ValidSuffix.Length; a++)
            {
                if ((MainPanel.FindName("C" + ValidSuffix.Substring(a, 1)) is CheckBox CControl))
                {
                    Transactions += (bool)CControl.IsChecked ? ValidSuffix.Substring(a, 1) : "";
                }
            }
            return Transactions;
        }

        private void Test_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The formula is uppercased first so that lower-case variable letters are
                // substituted too. Each replacement contains only digits and a point, so later
                // replacements cannot alter earlier ones. The default formula becomes ((100.000 *
                // 0.85) * 15) + 250.000, which works out to 1525.
                string Result = Formula.Text.Trim().ToUpper();
                if (!(string.IsNullOrEmpty(Result)))
                {
                    Result = Result.Replace("D", "100.000");
                    Result = Result.Replace("F", "0.85");
                    Result = Result.Replace("L", "15");
                    Result = Result.Replace("S", "250.000");
                    InlineCalculator Calculator = new(Result, 6);
                    decimal d = Calculator.Compute();
                    AlertBox.MessageBoxEx("Formula : " + Result + "\nResult : " + d.ToString("F6"), "Test Formula", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                    throw new DorlenoException("Empty formula !");
            }
            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, "Test Formula");
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // This is set before RaiseEvent because routed-event handlers run synchronously and
            // read it during the raise.
            IsCancelled = true;
            RoutedEventArgs EventArg = new RoutedEventArgs(ReOrderEvent, this);
            RaiseEvent(EventArg);
            this.Visibility = Visibility.Hidden;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            IsCancelled = false;
            RoutedEventArgs EventArg = new RoutedEventArgs(ReOrderEvent, this);
            RaiseEvent(EventArg);
            this.Visibility = Visibility.Hidden;
        }
    }
}
