/*
 * Lists tax slabs by name and opens NewEditTaxSlab to add or change one. Both actions pass an
 * IOParams object to the dialog, block on ShowDialog, and act only if the dialog set Done. A new
 * slab's ID is kept in LastID and the grid moves to it, while an edit refreshes the grid in place.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.TaxationClasses
{
    /// <summary>
    /// Interaction logic for TaxSlabs.xaml
    /// </summary>
    public partial class TaxSlabs : Window
    {
        /// <summary>
        /// ID of the last slab created through New in this window. It stays 0 until a New dialog
        /// reports Done and is not changed by edits.
        /// </summary>
        public int LastID = 0;
        public TaxSlabs()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        // Windows Functions
        //-----------------------------------------------------------------------
        //-----------------------------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception ex)
            {
                // A setup failure invalidates the window before the error is shown, and New_Click
                // and Edit_Click check IsValid() before acting.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }
        //-----------------------------------------------------------------------
        public void StartGrid()
        {
            DGridColumn Column;
            //---------------------------------------------------
            Column = new DGridColumn(DGridColumnType.TextBox, TaxSlabGrid);

            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.Width = 440;
            TaxSlabGrid.Columns.Add(Column);
            //---------------------------------------------------
            Column = new DGridColumn(DGridColumnType.TextBox, TaxSlabGrid);

            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            Column.IsPrimaryKey = true;
            // Hidden primary key, read by Edit_Click under the name "ID".
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            TaxSlabGrid.Columns.Add(Column);
            //---------------------------------------------------
            TaxSlabGrid.BrowseData = new SQLBrowse(TaxSlabGrid, ConnectionString.Database,
                "ONEX.TAXSLAB", null, null);
            // Only NAME is visible; the grid is filled from ONEX.TAXSLAB on the main database
            // connection.
            TaxSlabGrid.Start();
        }
        //-----------------------------------------------------------------------
        private void PushFocus()
        {
            TaxSlabGrid.Focus();
        }
        //-----------------------------------------------------------------------
        // Button Events
        //-----------------------------------------------------------------------
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // A fresh IOParams with no ID set, which is how this path differs from
                    // Edit_Click.
                    IOParams Params = new IOParams();
                    //-----------------------------------------------------------
                    NewEditTaxSlab TaxSlabWin = new NewEditTaxSlab();
                    TaxSlabWin.Params = Params;
                    TaxSlabWin.Owner = this;
                    // ShowDialog blocks until the dialog closes, so Params holds the dialog's
                    // result when it is checked below. Owner keeps the dialog in front of this
                    // window.
                    TaxSlabWin.ShowDialog();
                    //-----------------------------------------------------------
                    if (Params.Done == true)
                    {
                        // The new ID is read from Params after the dialog closes. For example, a
                        // slab saved as ID 12 sets LastID to 12 and moves the grid to key "12".
                        LastID = Params.ID;
                        TaxSlabGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            // Focus returns to the grid after the dialog closes or an error is shown.
            PushFocus();
        }
        //---------------------------------------------------------------
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            // Edit needs a current row as well as a valid window.
            if (this.IsValid() && TaxSlabGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();
                    FieldValue IDValue = TaxSlabGrid.GetCurrentFieldValue("ID");
                    if (IDValue.Present == true)
                    {
                        // Unlike New, the ID is filled in before the dialog opens. A missing key
                        // throws DataReadError, and no dialog opens.
                        Params.ID = (System.Int32)IDValue.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    NewEditTaxSlab TaxSlabWin = new NewEditTaxSlab();
                    TaxSlabWin.Params = Params;
                    TaxSlabWin.Owner = this;
                    TaxSlabWin.ShowDialog();
                    //-------------------------------------------------------
                    if (Params.Done == true)
                    {
                        // The row already exists, so the grid is refreshed at its position instead
                        // of being moved to a new key.
                        TaxSlabGrid.RepositionRefresh();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            // Focus returns to the grid whether or not the edit was saved.
            PushFocus();
        }
        //---------------------------------------------------------------
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        //-----------------------------------------------------------------------
    }
    //---------------------------------------------------------------------------
    //---------------------------------------------------------------------------
}
