/*
 * Lets the user pick one payment term from a grid sorted by name and hands the choice back through
 * RetParams, which the caller must supply before the window loads. On load, the grid moves to the
 * term whose ID the caller passed in, if any. Enter or the Select button copies the current row's
 * ID and NAME into RetParams and clears Cancelled. Escape or Cancel just closes the window,
 * leaving RetParams as the caller set it.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Dorleno.PaymentTerm
{
    /// <summary>
    /// Interaction logic for PaymentTermSelection.xaml
    /// </summary>
    public partial class PaymentTermSelection : Window
    {
        /// <summary>
        /// Shared with the caller. It is read on load for the starting ID and written by Select
        /// with the chosen ID, the name and Cancelled = false.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public PaymentTermSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties (this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // Only a positive ID moves the grid. For example, ID 7 moves it to the row whose
                // key is "7", while 0 leaves the grid where Start put it.
                if (RetParams.ID > 0)
                {
                    PaymentTermGrid.RepositionNew(RetParams.ID.ToString());
                }
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn d;
            d = new DGridColumn(DGridColumnType.TextBox, PaymentTermGrid);
            d.DataType = DGridDataType.String;
            d.Header = "Name";
            d.Footer = "";
            d.FieldName = "NAME";
            d.IsSortColumn = true;
            d.Width = 600;
            d.FillGrid = true;
            PaymentTermGrid.Columns.Add(d);

            d = new DGridColumn(DGridColumnType.TextBox, PaymentTermGrid);
            d.DataType = DGridDataType.Integer;
            d.Header = "ID";
            d.Footer = "";
            d.FieldName = "ID";
            d.IsPrimaryKey = true;
            d.Hidden = true;
            d.HorizontalContentAlignment = HorizontalAlignment.Right;
            PaymentTermGrid.Columns.Add(d);

            // Routes keys pressed in the grid to ProcessKey below, so that Enter and Escape act on
            // the window.
            PaymentTermGrid.ProcessKey = new DGridProcessKey(this.ProcessKey);
            PaymentTermGrid.BrowseData = new SQLBrowse(PaymentTermGrid, ConnectionString.Database, "ONEX.PAYMENTTERM", null, null);
            PaymentTermGrid.Start();
        }

        /// <summary>
        /// Returns true only for Enter and Escape, the two keys it acts on; any other key returns
        /// false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Ret = false;

            switch (Key)
            {
                // Select

                case Key.Enter:
                    Select();
                    Ret = true;
                    break;

                // Cancel

                case Key.Escape:
                    Cancel();
                    Ret = true;
                    break;
            }

            return Ret;
        }

        private void Select()
        {
            if (this.IsValid() && PaymentTermGrid.HasRows())
            {
                try
                {
                    FieldValue F;
                    F = PaymentTermGrid.GetCurrentFieldValue("ID");
                    // ID is written to RetParams before NAME is read. If NAME is then missing,
                    // RetParams.ID already holds the new value, but Cancelled has not been
                    // cleared.
                    if (F.Present)
                    {
                        RetParams.ID = (int)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    F = PaymentTermGrid.GetCurrentFieldValue("NAME");
                    if (F.Present)
                    {
                        RetParams.Name = (string)F.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }

                    // Cancelled is cleared only after both fields were read. On any failure the
                    // catch keeps the window open and shows the error.
                    RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception Ex)
                {
                    this.Invalidate();
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
        }

        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            PaymentTermGrid.Focus();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }
    }
}
