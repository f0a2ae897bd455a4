/*
 * Shows the items of a BarLineChart as a single-series bar graph in a dialog that closes on Enter.
 * Graph must be assigned before the window loads. On Loaded, PaintGraphAsync checks the items,
 * copies each item's title and first number into the BarGraph table and paints it. Any failure is
 * shown as an error message.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Dorleno
{
    public partial class DoubleBarBox : Window
    {
        public BarLineChart Graph;
        public DoubleBarBox()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            PaintGraphAsync();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                Close();
            }
        }

        // Using Task to Avoid Blocking the Main Thread
        public async Task<bool> PaintGraphAsync()
        {
            bool Result = false;

            try
            {
                Wait.StartWait();

                // Awaiting the delay yields to the dispatcher so the window and the wait indicator
                // appear first; the rest then resumes on the UI thread.
                await Task.Delay(1000);

                // Accepted input is 1 to 30 items. Only the first item's Numbers count is checked,
                // and every item contributes just Numbers[0].
                if (Graph.GraphItems.Count == 0)
                {
                    throw new DorlenoException("No data for display !");
                }
				else if (Graph.GraphItems.Count > 30 || Graph.GraphItems[0].Numbers.Count > 1)
				{
					throw new DorlenoException("Too many items for display !");
				}

				BarGraph.CaptionText = Graph.Title;
                BarGraph.T.Rows.Clear();

                DataRow DRow;
                foreach (BarChartItem Item in Graph.GraphItems)
                {
                    DRow = BarGraph.T.NewRow();
                    DRow["X"] = Item.Title;
                    DRow["Y"] = Item.Numbers[0];
                    BarGraph.T.Rows.Add(DRow);
                }
                BarGraph.FormatString = Graph.StringFormat;
                BarGraph.PaintGraph();

                Result = true;
            }
            catch (Exception Error)
            {
                Result = false;
                ExceptionMessage.ShowError(Error, "Error");
            }
            finally
            {
                Wait.StopWait();
            }

            return Result;
        }
    }
}
