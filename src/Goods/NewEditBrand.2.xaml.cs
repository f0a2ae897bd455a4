/*
 * Creates or edits either a brand or a document type, chosen by Params.Type: "B" means brand, and
 * any other value means document type. On load it fills the Doc list from Settings.Documents and
 * shows the document picker only for document types. When Params.ID is positive it also reads the
 * existing row through GetData. Save_Click passes the entered values to ONEX.NEWEDITBRAND and,
 * after the call returns, records any new ID and sets Params.Done, which the caller reads once the
 * window closes. Params must be assigned before the window loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Dorleno.Goods
{
    /// <summary>
    /// Interaction logic for NewEditBrand.xaml
    /// </summary>
    public partial class NewEditBrand
    {
        /// <summary>
        /// Shared with the caller: Type, ID and Document are read here, and ID and Done are written
        /// back by Save_Click.
        /// </summary>
        public IOParams Params;
        /// <summary>
        /// Rebuilt on each load from Settings.Documents, keeping only ID and Name, and bound as the
        /// Doc items.
        /// </summary>
        private ObservableCollection<GeneralClass> DocList;
        /// <summary>
        /// Set at load, before GetData runs, so that titles, the caption and the not-found message
        /// all use "Brand" or "Document Type".
        /// </summary>
        string EntityName = "";
        public NewEditBrand()
        {
            InitializeComponent();
            //Generic window properties must be set using this method call
            CommonProperties.SetWindowProperties(this);
        }

        //Executed when the window is loading
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null Type is not "B", so it is treated as a document type.
                EntityName = Params.Type == "B" ? "Brand" : "Document Type";
                DocList = new ObservableCollection<GeneralClass>();
                foreach (Document document in Settings.Documents)
                {
                    DocList.Add(new GeneralClass() { ID = document.ID, Name = document.Name });
                }
                Doc.ItemsSource = DocList;
                // Each entry's value is its document ID (SelectedValuePath ID), so ID 3 selects
                // the entry of document 3, whatever its position in Settings.Documents.
                Doc.SelectedValue = Params.Document;
                // Only document types make the caption and picker visible; for brands both keep
                // their initial visibility.
                if (Params.Type != "B")
                {
                    DCaption.Visibility = Visibility.Visible;
                    Doc.Visibility = Visibility.Visible;
                }
                // A zero or negative ID means a new record, with a title such as "New Brand"; a
                // positive ID loads the stored row and gives a title such as "Edit Brand".
                if (Params.ID > 0)
                {
                    Title = "Edit " + EntityName;
                    GetData();
                }
                else
                {
                    Title = "New " + EntityName;
                }
                Caption.Text = EntityName;
            }
            catch (Exception ex)
            {
                // Any load failure marks the window through Invalidate and shows the error under
                // the current title; focus still moves to Brand afterwards.
                this.Invalidate();
                ex.ShowError(Title);
            }              
            Brand.Focus();
        }

        //Get the data for the selected brand or document type
        public void GetData()
        {
            SqlConnection Conn = null;
            try
            {
                Conn = ConnectionString.GetConnection();
                // The table follows Type: ONEX.BRAND for brands, ONEX.SALETYPE otherwise, filtered
                // on the single ID.
                SqlCommand command = new SqlCommand("SELECT * FROM " + (Params.Type == "B" ? "ONEX.BRAND" : "ONEX.SALETYPE") + " WHERE ID = " + Params.ID.ToString() + ";", Conn);
                DataSet Data = new DataSet();
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                adapter.Fill(Data, "T");
                DataTable Table = Data.Tables["T"];
                // Zero or several matching rows raise a DorlenoException, which the catch below
                // reports like any other error.
                if (Table.Rows.Count == 1)
                {
                    // The casts need NAME and SHORTNAME to hold strings; a DBNull value throws an
                    // InvalidCastException, which the catch reports.
                    Brand.Text = (string)Table.Rows[0]["NAME"];
                    ShortName.Text = (string)Table.Rows[0]["SHORTNAME"];
                    if(Params.Type != "B")
                    {
                        // Same mapping as in Window_Loaded: DOCUMENT 1 selects the entry of
                        // document ID 1.
                        Doc.SelectedValue = (int)Table.Rows[0]["DOCUMENT"];
                    }                    
                }
                else
                {
                    throw new DorlenoException("Selected " + EntityName + " is not available now !");
                }
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                Ex.ShowError(Title);
            }
            finally
            {
                // Runs even when GetConnection threw, in which case Conn is still null.
                ConnectionString.CloseConnection(Conn);
            }
        }

        //Close window when the mouse is up
        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        //Close window without saving anything if user cancels an transaction
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //Save a brand
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // When IsValid returns false nothing is saved and the window stays as it is.
            if (this.IsValid())
            {
                SqlConnection Conn = null;
                try
                {
                    // The name is passed through GetValidatedSQLText and then trimmed; if the
                    // result is empty, the error is raised before any connection is opened.
                    string BrandText = Brand.Text.GetValidatedSQLText().Trim();
                    if (string.IsNullOrEmpty(BrandText))
                    {
                        throw new DorlenoException("Name is empty !");
                    }
                    Conn = ConnectionString.GetConnection();
                    // The procedure gets the operator and session with the values and returns the
                    // record ID through the @NID output parameter.
                    SqlCommand command = new SqlCommand("EXEC ONEX.NEWEDITBRAND @OPERATOR, @SESSION, @ID, @TYPE, @BRAND, @SHORTNAME, @DOCUMENT, @NID OUTPUT; ", Conn);
                    command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    command.Parameters.AddWithValue("@ID", Params.ID);
                    command.Parameters.AddWithValue("@TYPE", Params.Type);
                    command.Parameters.AddWithValue("@BRAND", BrandText);
                    command.Parameters.AddWithValue("@SHORTNAME", ShortName.Text.GetValidatedSQLText().Trim());
                    // Brands send 0; document types send the selected document's ID, or 0 when none
                    // is selected.
                    command.Parameters.AddWithValue("@DOCUMENT", Params.Type == "B" ? 0 : Doc.SelectedValue ?? 0);
                    command.Parameters.Add("@NID", System.Data.SqlDbType.Int);
                    command.Parameters["@NID"].Direction = ParameterDirection.Output;
                    command.ExecuteNonQuery();
                    // Only a new record (ID 0) takes the ID from @NID; an edit keeps the ID it was
                    // opened with.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)command.Parameters["@NID"].Value;
                    }
                    // Reached only after ExecuteNonQuery returns; any exception skips it, shows
                    // the error and keeps the window open.
                    Params.Done = true;
                }
                catch (Exception Ex)
                {
                    Ex.ShowError(Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Conn);
                }
                // A successful save closes the window; otherwise focus returns to the name box for
                // correction.
                if (Params.Done)
                {
                    this.Close();
                }
                else
                {
                    Brand.Focus();
                }
            }
        }
    }
}
