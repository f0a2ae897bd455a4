/*
 * Dialog that evaluates an arithmetic expression typed into its box, starting from OriginalAmount,
 * and shows the result as the text changes. Each change after load recalculates through
 * Utility.Calculator. Enter or the accept element closes it with Cancelled false and the result in
 * ResultAmount, while Esc closes it with the original amount restored.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Dorleno;

public partial class Calculator : Window
{
    /// <summary>
    /// Decimal places from the country settings; they form FormatString, so 2 gives "F2".
    /// </summary>
    public int Decimals = Settings.Country.Decimals;

    public decimal OriginalAmount = 0;
    public decimal ResultAmount = 0;

    public string FormatString;
    public bool Cancelled = true;

    public bool AcceptEnter = false;
    public bool Started = false;

    public Calculator()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }

    #region Window Events
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        Icon.ToolTip = "+ Add - Deduct * Multiply / Divide % Percent\n\nExamples\n5+4\n5*4\n120/6\n560%12.5\n5+4+3-1.2";

        // Starting from the input means that closing without a valid calculation returns the
        // amount unchanged.
        ResultAmount = OriginalAmount;
        FormatString = "F" + Decimals.ToString();
        Box.Text = OriginalAmount.ToString(FormatString);
        Box.Select(Box.Text.Length, 0);
        Box.Focus();
        Calculate();
        Started = true;
    }
    #endregion

    public void Calculate()
    {
        var result = Utility.Calculator(Box.Text.Trim());
        if (result.Item1)
        {
            AcceptEnter = true;
            Message.Inlines.Clear();
            Message.Inlines.Add(new Run("Result : "));
            Run run = new Run(result.Item2.ToString(FormatString));
            run.Foreground = Brushes.Red;
            Message.Inlines.Add(run);
            Message.Inlines.Add(new Run(". Press Enter to accept or Esc to exit."));
            // Rounds through the displayed format, so with two decimals 10/3 is stored as 3.33,
            // matching what the user sees.
            ResultAmount = Decimal.Parse(result.Item2.ToString(FormatString));
        }
        else
        {
            AcceptEnter = false;
            Message.Inlines.Clear();
            Message.Inlines.Add(new Run("No calculation. Press Esc to exit."));
            ResultAmount = OriginalAmount;
        }
    }

    private void Text_Changed(object sender, TextChangedEventArgs e)
    {
        if (Started)
            Calculate();
    }

    private void Preview_Key(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Enter:
                if(AcceptEnter)
                {
                    Cancelled = false;
                    e.Handled = true;
                }
                break;
            case Key.Escape:
                ResultAmount = OriginalAmount;
                e.Handled = true;
                break;
        }

        // Enter without a valid result is left unhandled, so the dialog stays open.
        if (e.Handled)
            Close();
    }

    private void Accept_Down(object sender, MouseButtonEventArgs e)
    {
        if(AcceptEnter)
        {
            Cancelled = false;
            Close();
        }
    }
}
