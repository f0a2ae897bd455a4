/*
 * Browses the tax slabs in ONEX.TAXSLAB and opens NewEditTaxSlab as a modal dialog to add or
 * change one. It passes an IOParams object in and reads its Done flag and ID back after the dialog
 * closes. After a new slab is saved, its ID is kept in LastID and the grid moves to it; after an
 * edit, the grid refreshes in place. New and Edit both end by returning focus to the grid.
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
        /// ID of the last slab created through New_Click; edits leave it unchanged, and it stays 0
        /// until one is created.
        /// </summary>
        public int LastID;

        public TaxSlabs()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
            }
            catch (Exception Ex)
            {
                
                // New and Edit check WinExtension.IsValid, so after a failed setup they do
                // nothing.
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(Ex, Title);
            }
            PushFocus();
        }

        public void StartGrid()
        {
            DGridColumn C;

            C = new DGridColumn(DGridColumnType.TextBox, TaxSlabGrid);
            C.DataType = DGridDataType.String;
            C.Header = "Name";
            C.Footer = "";
            C.FieldName = "NAME";
            C.IsSortColumn = true;
            C.Width = 440;

            TaxSlabGrid.Columns.Add(C);

            C = new DGridColumn(DGridColumnType.TextBox, TaxSlabGrid);
            C.DataType = DGridDataType.Integer;
            C.Header = "ID";
            C.Footer = "";
            C.FieldName = "ID";
            // The hidden ID key is what Edit_Click reads and New_Click repositions to.
            C.IsPrimaryKey = true;
            C.Hidden = true;
            C.HorizontalContentAlignment = HorizontalAlignment.Center;
            TaxSlabGrid.Columns.Add(C);

            TaxSlabGrid.BrowseData = new SQLBrowse(TaxSlabGrid, ConnectionString.Database, "ONEX.TAXSLAB");

            TaxSlabGrid.Start();
        }

        private void PushFocus()
        {
            TaxSlabGrid.Focus();
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            IOParams P;

            if (WinExtension.IsValid(this))
            {
                try
                {
                    P = new IOParams();

                    NewEditTaxSlab W = new NewEditTaxSlab();
                    W.Params = P;
                    W.Owner = this;
                    W.ShowDialog();

                    // Only a dialog that sets Done updates LastID and moves the grid to the new
                    // row.
                    if (P.Done)
                    {
                        LastID = P.ID;
                        TaxSlabGrid.RepositionNew(P.ID.ToString());
                    }
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, Title);
                }
            }
            PushFocus();
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            IOParams P;
            FieldValue F;

            if (WinExtension.IsValid(this))
            {
                if (TaxSlabGrid.HasRows())
                {
                    try
                    {
                        P = new IOParams();

                        F = TaxSlabGrid.GetCurrentFieldValue("ID");

                        if (F.Present)
                        {
                            P.ID = (int)F.Value;

                            NewEditTaxSlab W = new NewEditTaxSlab();

                            W.Params = P;
                            W.Owner = this;
                            W.ShowDialog();

                            if (P.Done)
                            {

                                // The edited row already exists, so the grid refreshes around its
                                // position instead of seeking a new key.
                                TaxSlabGrid.RepositionRefresh();
                            }
                        }
                        else
                        {
                            // A current row with no ID counts as a read error, which the catch
                            // below shows.
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }


                    }
                    catch (Exception Ex)
                    {
                        ExceptionMessage.ShowError(Ex, Title);
                    }
                }
            }
            PushFocus();
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
