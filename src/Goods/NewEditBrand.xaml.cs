/*
 * Shows a modal form that creates or edits either a brand or a document type. Params.Type picks
 * which one: "B" means brand, and any other value means document type, which shows the document
 * combo and reads a different table. The caller sets Params first. Window_Loaded then fills the
 * combo and, for a positive ID, calls GetData to load the fields. Save_Click sends everything to
 * ONEX.NEWEDITBRAND, writes the new number back into Params.ID for a new record and sets
 * Params.Done, which is the only sign of a save the caller gets.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Goods
{
    public partial class NewEditBrand : Window
    {
        /// <summary>
        /// Shared with the caller. ID 0 means a new record, Type selects brand or document type and
        /// Document gives the first combo choice. Done and ID carry the result back.
        /// </summary>
        public IOParams Params;
        private string EntityName = "";
        private ObservableCollection<GeneralClass> DocList;

        public NewEditBrand()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                EntityName = (Params.Type == "B" ? "Brand" : "Document Type");

                //Fill Document Combo (only Document Type)
                DocList = [];

                // Each combo entry carries its document ID as its value (SelectedValuePath ID), so
                // a document is found by its ID, whatever its position in Settings.Documents.
                foreach (Document doc in Settings.Documents)
                {
                    DocList.Add(new GeneralClass() { ID = doc.ID, Name = doc.Name });
                }

                this.Doc.ItemsSource = DocList;
                // Params.Document 2 preselects the document with ID 2, while a value of 0 matches
                // none and leaves the combo empty.
                this.Doc.SelectedValue = Params.Document;

                if (Params.Type != "B")
                {
                    this.DCaption.Visibility = Visibility.Visible;
                    this.Doc.Visibility = Visibility.Visible;
                }

                if (Params.ID > 0)
                {
                    this.Title = "Edit " + EntityName;

                    // GetData catches its own errors, so a missing record is reported there and
                    // never reaches the catch below.
                    GetData();
                }
                else
                {
                    this.Title = "New " + EntityName;
                }

                this.Caption.Text = EntityName;
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }

            // Runs even after an error, so the name box always gets focus.
            this.Brand.Focus();
        }

        public void GetData()
        {
            SqlConnection Connection = null;

            try
            {
                Connection = ConnectionString.GetConnection();
                // The table is chosen by the same Type test that sets EntityName.
                SqlCommand cmd = new(($"SELECT * FROM {(Params.Type == "B" ? "ONEX.BRAND" : "ONEX.SALETYPE")} WHERE ID = {Params.ID.ToString()};"), Connection);

                DataSet DataSet = new();
                SqlDataAdapter DataAdapter = new(cmd);
                DataAdapter.Fill(DataSet, "T");

                DataTable dt = DataSet.Tables["T"];

                if (dt.Rows.Count == 1)
                {
                    this.Brand.Text = (string)dt.Rows[0]["NAME"];
                    this.ShortName.Text = (string)dt.Rows[0]["SHORTNAME"];

                    if (Params.Type != "B")
                    {
                        // A stored document number of 3 selects the entry of document ID 3.
                        this.Doc.SelectedValue = (int)dt.Rows[0]["DOCUMENT"];
                    }
                }
                else
                {
                    // Caught just below, so the user sees the message and the form is invalidated
                    // instead of the load failing.
                    throw new DorlenoException("Selected " + EntityName + " is not available now !");
                }
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// Closing without saving leaves Params.Done as it was.
        /// </summary>
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            base.Close();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection connection = null;

                try
                {
                    // Trim runs after the validation call, so a name made only of spaces becomes
                    // empty and is rejected below. That exception goes to the same catch, so
                    // nothing is sent and the window stays open.
                    string Name = Utility.GetValidatedSQLText(this.Brand.Text).Trim();

                    if (string.IsNullOrEmpty(Name))
                    {
                        throw new DorlenoException("Name is empty !");
                    }

                    connection = ConnectionString.GetConnection();
                    SqlCommand cmd = new("EXEC ONEX.NEWEDITBRAND @OPERATOR, @SESSION, @ID, @TYPE, @BRAND, @SHORTNAME, @DOCUMENT, @NID OUTPUT; ", connection);
                    cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                    cmd.Parameters.AddWithValue("@ID", Params.ID);
                    cmd.Parameters.AddWithValue("@TYPE", Params.Type);
                    cmd.Parameters.AddWithValue("@BRAND", Name);
                    cmd.Parameters.AddWithValue("@SHORTNAME", Utility.GetValidatedSQLText(this.ShortName.Text).Trim());
                    // Brands always send 0. For document types, the chosen document's ID is sent, and
                    // no selection also sends 0.
                    cmd.Parameters.AddWithValue("@DOCUMENT", (Params.Type == "B" ? 0 : this.Doc.SelectedValue ?? 0));
                    cmd.Parameters.Add("@NID", SqlDbType.Int);
                    cmd.Parameters["@NID"].Direction = ParameterDirection.Output;
                    cmd.ExecuteNonQuery();

                    // Only a new record takes the number from @NID, and an edit keeps its existing
                    // ID.
                    if (Params.ID == 0)
                    {
                        Params.ID = (int)cmd.Parameters["@NID"].Value;
                    }

                    Params.Done = true;
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(connection);
                }

                // Checked after finally, so the connection is already closed. If the save failed,
                // Done is not set here and focus returns to the name for correction.
                if (Params.Done)
                {
                    base.Close();
                }
                else
                {
                    this.Brand.Focus();
                }
            }
        }
    }
}
