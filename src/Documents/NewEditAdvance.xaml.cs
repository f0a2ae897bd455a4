/*
 * Modal dialog that adds or edits one advance line in the AdvanceGST table: HSN/SAC code, goods or
 * service, taxable amount, main tax and three cess amounts. Before showing it, the caller sets
 * AdvanceGST and, to edit an existing line, CurrentRow; with CurrentRow null the dialog creates a
 * new row. IsCancelled stays true unless Save passes validation and writes the fields, so the
 * caller checks it after the dialog closes.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;

namespace Dorleno.Documents
{
    /// <summary>
    /// Interaction logic for NewEditAdvance.xaml
    /// </summary>
    public partial class NewEditAdvance : Window
    {
        public bool IsCancelled = true;
        public AdvanceGST AdvanceGST;
        /// <summary>
        /// The row being edited, or null for a new line; after a successful save it holds the row
        /// that was written.
        /// </summary>
        public DataRow CurrentRow;


        public NewEditAdvance()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }//Constructor

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Caption.Text = "Advance and " + Settings.Global.TaxSystem;
            if (CurrentRow != null)
            {
                HSN.ID = (int)CurrentRow["HSN"];
                HSN.EntityName = (string)CurrentRow["HSNNAME"];
                // Any GS value other than "Goods" selects Service.
                if ((string)CurrentRow["GS"] == "Goods")
                {
                    Goods.IsChecked = true;
                }
                else
                {
                    Service.IsChecked = true;
                }
                Taxable.OriginalAmount = (decimal)CurrentRow["TAXABLE"];
                MainTax.ID = (int)CurrentRow["MAINTAX"];
                MainTax.EntityName = (string)CurrentRow["MAINTAXNAME"];
                Cess.OriginalAmount = (decimal)CurrentRow["CESS"];
                StateCess.OriginalAmount = (decimal)CurrentRow["SPLCESS"];
                NonAdvolCess.OriginalAmount = (decimal)CurrentRow["NONADVOLCESS"];
            }
            HSN.Focus();
        }//Window_Loaded

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // An ID of 0 means no entity has been picked in that box.
                if (HSN.ID == 0)
                {
                    throw new DorlenoException("HSN Code is not selected !");
                }
                if (MainTax.ID == 0)
                {
                    throw new DorlenoException(Settings.Global.TaxSystem + " is not selected !");
                }
                if (Taxable.Amount == 0)
                {
                    throw new DorlenoException("Taxable is zero !");
                }

                // Each HSN may appear once in the table, and a match is allowed only when it is
                // the row being edited, compared by reference. For example, editing the row with
                // HSN 5 passes over itself, but a second row with HSN 5, or any match while
                // adding, throws.
                foreach (DataRow item in AdvanceGST.T.Rows)
                {
                    if (HSN.ID == (int)item["HSN"])
                    {
                        if (CurrentRow == null || CurrentRow != item)
                        {
                            throw new DorlenoException("HSN Code/SAC is already selected !");
                        }
                    }
                }

                if (CurrentRow == null)
                {
                    // NewRow returns a detached row with the table's columns; it is not added to
                    // Rows here.
                    CurrentRow = AdvanceGST.T.NewRow();
                }
                CurrentRow["HSN"] = HSN.ID;
                CurrentRow["HSNNAME"] = HSN.EntityName;
                CurrentRow["GS"] = (bool)Goods.IsChecked ? "Goods" : "Service";
                CurrentRow["TAXABLE"] = Taxable.Amount;
                CurrentRow["MAINTAX"] = MainTax.ID;
                CurrentRow["MAINTAXNAME"] = MainTax.EntityName;
                CurrentRow["CESS"] = Cess.Amount;
                CurrentRow["SPLCESS"] = StateCess.Amount;
                CurrentRow["NONADVOLCESS"] = NonAdvolCess.Amount;

                IsCancelled = false;
                this.Close();
            }
            catch (Exception ex)
            {
                // Any error keeps the dialog open, with IsCancelled still true.
                ExceptionMessage.ShowError(ex, "Error");
            }
        }//Save_Click

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }//Cancel_Click
    }//NewEditAdvance
}
