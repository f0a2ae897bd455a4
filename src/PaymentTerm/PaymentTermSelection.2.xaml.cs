/*
 * Lets the user pick one payment term and returns it through RetParams, which the caller must set
 * before the window loads. On load the grid is built and, if RetParams.ID is positive, moved to
 * that term. Enter or the Select button copies ID and NAME into RetParams, sets Cancelled to false
 * and closes the window. Escape, Cancel or the close handler only close it. Cancelled is written
 * only on a successful select, so a cancelled pick leaves whatever value the caller stored there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.PaymentTerm
{
    public partial class PaymentTermSelection : Window
    {
        /// <summary>
        /// Shared with the caller: it carries in the term to preselect and carries out the chosen
        /// ID and name.
        /// </summary>
        public ReturnValue RetParams { get; set; }

        public PaymentTermSelection()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();

                // An ID of zero or less leaves the grid at its default position. If RetParams is
                // null, the access throws and the window is invalidated.
                if (RetParams.ID > 0)
                    PaymentTermGrid.RepositionNew(RetParams.ID.ToString());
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
            DGridColumn Column;

            Column = new DGridColumn(DGridColumnType.TextBox, PaymentTermGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 600;
            Column.FillGrid = true;
            PaymentTermGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, PaymentTermGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            PaymentTermGrid.Columns.Add(Column);

            // The key hook is set before Start, alongside the browse source.
            PaymentTermGrid.ProcessKey = ProcessKey;
            PaymentTermGrid.BrowseData = new SQLBrowse(PaymentTermGrid, ConnectionString.Database, "ONEX.PAYMENTTERM");
            PaymentTermGrid.Start();
        }

        /// <summary>
        /// Returns true only for Enter and Escape, and false for every other key. Enter counts as
        /// handled even when Select does nothing because the grid is empty or the window is
        /// invalid.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;

            switch (Key)
            {
                case Key.Enter:
                    Select();
                    Handled = true;
                    break;

                case Key.Escape:
                    Cancel();
                    Handled = true;
                    break;
            }

            return Handled;
        }

        private void Select()
        {
            if (this.IsValid())
            {
                if (PaymentTermGrid.HasRows())
                {
                    try
                    {
                        // ID is written before NAME is read. If reading NAME fails, RetParams.ID
                        // has already changed but Cancelled is not cleared and the window stays
                        // open.
                        FieldValue Return = PaymentTermGrid.GetCurrentFieldValue("ID");

                        if (Return.Present)
                            RetParams.ID = (int)Return.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        Return = PaymentTermGrid.GetCurrentFieldValue("NAME");

                        if (Return.Present)
                            RetParams.Name = (string)Return.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        RetParams.Cancelled = false;
                        this.Close();
                    }
                    catch (Exception Ex)
                    {
                        // A failed read invalidates the window, and after that IsValid blocks
                        // further selects.
                        this.Invalidate();
                        ExceptionMessage.ShowError(Ex, this.Title);
                    }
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

        /// <summary>
        /// The button path refocuses the grid, which matters when Select did not close the window.
        /// The Enter path in ProcessKey does not refocus.
        /// </summary>
        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            PushFocus();
        }
    }
}
