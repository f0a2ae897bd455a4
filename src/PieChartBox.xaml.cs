/*
 * Shows a window holding one PieChart built from the rows of a DataTable with columns X (title)
 * and Y (value). When the window loads, the chart is created, given the caller's format, filled
 * with one item per row and drawn; an empty table shows a message instead. Escape closes the
 * window.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Dorleno.Configuration;
using Dorleno;

namespace Dorleno;
public partial class PieChartBox : Window
{
    public string Caption;
    public string FormatString;
    /// <summary>
    /// Must be assigned before the window loads, since loading reads its rows.
    /// </summary>
    public DataTable T;
    public PieChartBox()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }
    void Window_Loaded(object sender, RoutedEventArgs e)
    {
        DrawPieChart();
    }
    public void DrawPieChart()
    {
        if (T.Rows.Count > 0)
        {
            try
            {
                // Sorting is turned off so slices keep the table's row order, and the chart is
                // added to ChartArea first because DrawGraph finds it as the first child.
                PieChart Chart = new Dorleno.PieChart();
                Chart.StringFormat = FormatString;
                Chart.SortItems = false;
                ChartArea.Children.Add(Chart);
                DrawGraph();
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, Title);
            }
        }
        else
        {
            MessageBox.Show("No data for display !", Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
    public void DrawGraph()
    {
        foreach(DataRow R in T.Rows)
        {
            string Title = (string)R["X"];
            // A null Y counts as zero; a negative value is charted by its magnitude with " (-)"
            // added to its title, so the chart itself never sees negative numbers.
            decimal Number = R["Y"] != DBNull.Value ? (decimal)R["Y"] : 0.00M;
            if(Number  < 0.00m)
            {
                Number = Math.Abs(Number);
                Title += " (-)";
            }
            ((PieChart)ChartArea.Children[0]).GraphItems.Add(new PieChartItem(Title, Number));
        }
        PieChart P = (PieChart)ChartArea.Children[0];
        P.Title = Caption;
        P.ParentWindow = this;
        P.DrawPieChart();
    }
    void Key_Down(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            e.Handled = true;
            Close();
        }
    }
}
