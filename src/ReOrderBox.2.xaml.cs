/*
 * Edits reorder-level settings either for one item or, when no item name is given, globally: a
 * formula, the transaction types it covers, a default lead time and an item-or-batch choice. The
 * host fills it with InitBox and the Set methods, handles the bubbling ReOrder event, then reads
 * IsCancelled and the Get methods. Transaction types travel as a string of letters D to K, one per
 * checkbox named C plus the letter.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dorleno
{
 public partial class ReOrderBox : UserControl
 {
  string Sufiix = "ABCDEFGHIJK";
  string ValidSuffix = "DEFGHIJK";
  public static readonly RoutedEvent ReOrderEvent = EventManager.RegisterRoutedEvent("ReOrder", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ReOrderBox));
  public event RoutedEventHandler ReOrder { add { AddHandler(ReOrderEvent, value); } remove { RemoveHandler(ReOrderEvent, value); } }
  public int Goods { get; set; }
  public string GoodsName { get; set; } = "";
  public bool IsCancelled { get; set; }
  public ReOrderBox()
  {
   InitializeComponent();
  }
  private void ReOrderBox_Loaded(object sender, RoutedEventArgs e)
  {
   // Checkboxes are picked by list position j, not by ID, so ID 4 at position 3 labels CD; a
   // matching document at position 11 or later makes Substring throw.
   for (int j = 0; j < Settings.Documents.Count; j++)
   {
    if (Settings.Documents[j].ID >= 4 && Settings.Documents[j].ID <= 11)
    {
     CheckBox CBox = MainPanel.FindName("C" + Sufiix.Substring(j, 1)) as CheckBox;
     if (CBox != null) CBox.Content = Settings.Documents[j].Name;
    }
   }
   Info.Text =
    "In addition to numerical digits\n"
    + "and decimal point, a Reorder Level\n"
    + "formula can contain the following\n"
    + "symbols.\n\n"
    + "Operators : + - / * % ^\n"
    + "Left and right parentheses : ( )\n"
    + "D : Average Daily Usage\n"
    + "F : Seasonal Factor (0.50 for 50%)\n"
    + "L : Lead Time\n"
    + "S : Safety Level\n\n"
    + "Sample Values used for Formaula Test\n"
    + "D : 100.000\n"
    + "F : 0.85 (85%)\n"
    + "L : 15 days\n"
    + "S : 250.000";
   // Loaded resets the formula to this default, so SetFormula must run after loading for its value
   // to stay.
   Formula.Text = "((D * F) * L) + S";
  }
  /// <summary>
  /// Empty or null GName means global mode: lead time shown and item/batch radios hidden, and the
  /// reverse when a name is given. IsCancelled is reset so an earlier Cancel does not carry over.
  /// </summary>
  public void InitBox(int GId, string GName, bool IsBatch = false, bool IsBatched = false)
  {
   Goods = GId;
   GoodsName = GName;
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
   Visibility = Visibility.Visible;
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
   return Formula.Text.Trim().ToUpper();
  }
  /// <summary>
  /// Checks each of CD to CK whose letter occurs in TString and clears the rest; "DFK" checks CD,
  /// CF and CK, and other letters are ignored.
  /// </summary>
  public void SetTransactions(string TString)
  {
   for (int j = 0; j < ValidSuffix.Length; j++)
   {
    CheckBox CBox = MainPanel.FindName("C" + ValidSuffix.Substring(j, 1)) as CheckBox;
    if (CBox != null) CBox.IsChecked = TString.Contains(ValidSuffix.Substring(j, 1)) ? true : false;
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
  /// <summary>
  /// Letters come out in D to K order whatever the click order; checking CK then CD gives "DK".
  /// </summary>
  public string GetTransactions()
  {
   string Result = "";
   for (int j = 0; j < ValidSuffix.Length; j++)
   {
    CheckBox CBox = MainPanel.FindName("C" + ValidSuffix.Substring(j, 1)) as CheckBox;
    if (CBox != null) Result += (bool)CBox.IsChecked ? ValidSuffix.Substring(j, 1) : "";
   }
   return Result;
  }
  private void Test_Click(object sender, RoutedEventArgs e)
  {
   try
   {
    string A = Formula.Text.Trim().ToUpper();
    if (!string.IsNullOrEmpty(A))
    {
     // The default formula becomes ((100.000 * 0.85) * 15) + 250.000, which is 1525; no
     // replacement text contains D, F, L or S, so the order of replacements does not matter.
     A = A.Replace("D", "100.000");
     A = A.Replace("F", "0.85");
     A = A.Replace("L", "15");
     A = A.Replace("S", "250.000");
     InlineCalculator XCal = new InlineCalculator(A, 6);
     decimal Result = XCal.Compute();
     AlertBox.MessageBoxEx(
      "Formula : " + A + "\n"
      + "Result : " + Result.ToString("F6")
      , "Test Formula", MessageBoxButton.OK, MessageBoxImage.Information
     );
    }
    else throw new DorlenoException("Empty formula !");
   }
   catch (System.Exception Ex)
   {
    ExceptionMessage.ShowError(Ex, "Test Formula");
   }
  }
  private void Cancel_Click(object sender, RoutedEventArgs e)
  {
   // Set before raising so handlers can tell Save from Cancel through the sender's IsCancelled.
   IsCancelled = true;
   RoutedEventArgs newEventArgs = new RoutedEventArgs(ReOrderEvent, this);
   RaiseEvent(newEventArgs);
   Visibility = Visibility.Collapsed;
  }
  private void Save_Click(object sender, RoutedEventArgs e)
  {
   IsCancelled = false;
   RoutedEventArgs newEventArgs = new RoutedEventArgs(ReOrderEvent, this);
   RaiseEvent(newEventArgs);
   Visibility = Visibility.Collapsed;
  }
 }
}
