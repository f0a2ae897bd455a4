/*
 * Lists receipt transactions from ONEX.TRANS in a browse grid, filtered by date range, location,
 * document type and party, and opens the document behind the selected row. Window_Loaded sets the
 * default filters and calls StartGrid, which defines the columns and binds the grid using the
 * first set of clauses from GetFilters. Refresh_Click rebuilds the clauses from the current
 * controls and swaps them into the grid under the single FilterKey entry. The Location field is
 * shared by the location dialog, the context menu and GetFilters, and a value of 0 means every
 * location.
 */
#pragma warning disable CS8625 // Cannot convert null literal to non-nullable reference type.

using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.FinancialReports
{
    public partial class CustomerTransactions : Window
    {
        /// <summary>
        /// Holds the document types offered in TTypes; filled in Window_Loaded.
        /// </summary>
        private List<Document>? Documents;

        /// <summary>
        /// Location ID used as a filter; 0 leaves location unfiltered (see Menu_Click and
        /// GetFilters).
        /// </summary>
        public int Location = Settings.Location;

        /// <summary>
        /// Gates Refresh_Click so the grid is only re-filtered after Window_Loaded has tried to
        /// start it.
        /// </summary>
        public bool Started = false;

        /// <summary>
        /// Upper bound, inclusive, on the document IDs offered in TTypes.
        /// </summary>
        public int DocumentMax = 9;

        /// <summary>
        /// Key under which the date/type/party condition is stored, so Refresh_Click can replace it
        /// without touching other grid clauses.
        /// </summary>
        public string FilterKey = "TRANSFILT";

        public CustomerTransactions()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Users without the change-location permission lose the picker and its context menu,
            // so Location keeps its Settings value.
            if (!AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation)) 
            {
                ChangeLocation.Visibility = Visibility.Hidden;
            }
            HelpBox.ToolTip = Document.GetVisuals();
            From.OriginalDate = Settings.StartDate!.Value.Date.GetJustDate();
            DateTime Today = DateTime.Now.GetJustDate();
            // The To date defaults to today only when today falls inside the period from
            // Settings.StartDate to Settings.EndDate; otherwise it falls back to the period end,
            // so the range never runs past the period.
            if ((Today >= Settings.StartDate) && (Today <= Settings.EndDate))
            {
                To.OriginalDate = Today;
            }
            else
            {
                To.OriginalDate = Settings.EndDate!.Value.Date.GetJustDate();
            }
            AddContextMenu();
            Documents = [];
            // Only IDs 4 through DocumentMax are kept; with DocumentMax 9, IDs 1–3 and 10 are
            // excluded.
            foreach (Document D in Settings.Documents)
            {
                if (D.ID > 3 & D.ID <= DocumentMax)
                {
                    Documents.Add(D);
                }
            }
            TTypes.ItemsSource = Documents;
            // Selects the fourth entry of the filtered list, which GetFilters then reads through
            // SelectedValue.
            TTypes.SelectedIndex = 3;
            try
            {
                StartGrid();
            }
            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, Title);
            }
            // Set after the StartGrid attempt whether or not it succeeded, so Refresh stays
            // usable.
            Started = true;
            PushFocus();
        }

        public void PushFocus()
        {
            CustomerTransGrid.Focus();
        }

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            ExitWindow();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            ExitWindow();
        }

        /// <summary>
        /// Asks for confirmation; answering No keeps the window open and returns focus to the grid.
        /// </summary>
        public void ExitWindow()
        {
            MessageBoxResult Response = AlertBox.MessageBoxEx(Title + "\nAre you sure you want to exit !", Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false);
            if (Response == MessageBoxResult.Yes)
            {
                Close();
            }
            else
            {
                PushFocus();
            }
        }

        private void Change_Location(object sender, MouseButtonEventArgs e)
        {
            GetLocation();
        }

        private void GetLocation()
        {
            // The current Location goes in through Return.ID, and the dialog writes its choice
            // back into the same object; a cancelled dialog leaves Location unchanged.
            ReturnValue Return = new();
            Locations.LocationSelection Query = new();
            Return.ID = Location;
            Query.RetParams = Return;
            Query.Owner = this;
            Query.ShowDialog();
            if (!Return.Cancelled)
            {
                SetLocation(Return);
            }
        }

        public void SetLocation(ReturnValue R)
        {
            Location = R.ID;
            LocationName.Text = R.Name;
        }

        /// <summary>
        /// Both items share Menu_Click and are told apart by their Tag strings, so the Tag values
        /// here and the test in Menu_Click must match.
        /// </summary>
        private void AddContextMenu()
        {
            System.Windows.Media.FontFamilyConverter FC = new();
            ContextMenu Context = new();
            MenuItem Item = new MenuItem();
            Item.Header = "Select a Location";
            Item.FontFamily = (System.Windows.Media.FontFamily)FC.ConvertFromString(CommonProperties.FontFamily)!;
            Item.Tag = "Select";
            Item.Click += Menu_Click;
            Context.Items.Add(Item);
            Item = new MenuItem();
            Item.Header = "Select All Locations";
            Item.FontFamily = (System.Windows.Media.FontFamily)FC.ConvertFromString(CommonProperties.FontFamily)!;
            Item.Tag = "All";
            Item.Click += Menu_Click;
            Context.Items.Add(Item);
            ChangeLocation.ContextMenu = Context;
            ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            // Any Tag other than "Select" is treated as "All", which sets Location to 0 so
            // GetFilters adds no location condition.
            if ((string)((MenuItem)sender).Tag == "Select")
            {
                GetLocation();
            }
            else
            {
                ReturnValue Return = new();
                Return.ID = 0;
                Return.Name = "All";
                SetLocation(Return);
            }
        }

        /// <summary>
        /// Column order here is the display order. Entries with a Function are computed in the
        /// query under the given FieldName. The hidden DOCUMENT and ID columns feed View_Click.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column = new(DGridColumnType.TextBox, CustomerTransGrid)
            {
                DataType = DGridDataType.DateTime,
                Header = "Date",
                Footer = "",
                FieldName = "DATE",
                FormatString = Settings.Global.DateFormatString,
            };
            CustomerTransGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, CustomerTransGrid)
            {
                DataType = DGridDataType.String,
                Header = "Type",
                ToolTip = "Document Type",
                Footer = "",
                FieldName = "DTYPE",
                Function = "ONEX.GETDTYPE (DOCUMENT) AS DTYPE",
            };
            CustomerTransGrid.Columns.Add(Column);

            Column = new(DGridColumnType.CheckBox, CustomerTransGrid)
            {
                DataType = DGridDataType.String,
                Header = "L",
                Footer = "",
                ToolTip = "Locked",
                FieldName = "LOCKED",
                GetBool = (b) => { return b == "Y" ? true : false; },
                HorizontalContentAlignment = HorizontalAlignment.Center,
            };
            CustomerTransGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, CustomerTransGrid)
            {
                DataType = DGridDataType.String,
                Header = "Number",
                Footer = "",
                FieldName = "NUMBER",
            };
            CustomerTransGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, CustomerTransGrid)
            {
                DataType = DGridDataType.String,
                Header = "Particulars",
                Footer = "",
                FieldName = "PART",
                Function = "ONEX.GETTRANSACCOUNT (ACCOUNT, MIXED) AS PART",
            };
            CustomerTransGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, CustomerTransGrid)
            {
                DataType = DGridDataType.Decimal,
                Header = "Amount",
                Footer = "",
                FieldName = "AMOUNT",
                FormatString = Settings.Global.NumberFormat,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CustomerTransGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, CustomerTransGrid)
            {
                DataType = DGridDataType.String,
                Header = "Name",
                Footer = "",
                FieldName = "CUSTOMER",
                Function = "ONEX.GETTRANSNAME(ID) AS CUSTOMER",
            };
            CustomerTransGrid.Columns.Add(Column);

            // Hidden sort key; the same TRANSORT field is what GetFilters compares against the
            // date bounds.
            Column = new(DGridColumnType.TextBox, CustomerTransGrid)
            {
                DataType = DGridDataType.String,
                Header = "SORT",
                Footer = "",
                FieldName = "TRANSORT",
                IsSortColumn = true,
                Hidden = true,
            };
            CustomerTransGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, CustomerTransGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "D",
                Footer = "",
                FieldName = "DOCUMENT",
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CustomerTransGrid.Columns.Add(Column);

            Column = new(DGridColumnType.TextBox, CustomerTransGrid)
            {
                DataType = DGridDataType.Integer,
                Header = "ID",
                Footer = "",
                FieldName = "ID",
                IsPrimaryKey = true,
                Hidden = true,
                HorizontalContentAlignment = HorizontalAlignment.Right,
            };
            CustomerTransGrid.Columns.Add(Column);

            // If GetFilters fails, this dictionary is empty and the grid starts without the
            // date/type/party condition.
            Dictionary<string, string> Clauses = GetFilters();
            CustomerTransGrid.BrowseData = new(CustomerTransGrid, ConnectionString.Database, "ONEX.TRANS", null, Clauses);
            CustomerTransGrid.Start();
        }

        /// <summary>
        /// Returns one clause under FilterKey, or an empty dictionary if the date sort keys could
        /// not be fetched. The date range is half-open: the upper bound is the sort key for the day
        /// after To. For example, From 1 Apr and To 30 Apr compare TRANSORT against the keys for 1
        /// Apr and 1 May, so every entry on 30 Apr is included.
        /// </summary>
        public Dictionary<string, string> GetFilters()
        {
            string Start = "";
            string Finish = "";
            bool Done = false;
            Dictionary<string, string> Clauses = [];
            SqlConnection? Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                SqlCommand Command = new("SELECT ONEX.GETDATESORT(@DATE);", Connection);
                Command.Parameters.AddWithValue("@DATE", From.Date);
                Start = (string)Command.ExecuteScalar();

                // The same command is reused with only the parameter value changed, giving the
                // exclusive upper bound.
                Command.Parameters[0].Value = To.Date!.Value.Date.AddDays(1);
                Finish = (string)Command.ExecuteScalar();
                Done = true;
            }
            catch (Exception Error)
            {
                Done = false;
                ExceptionMessage.ShowError(Error, Title);
            }
            finally
            {
                // Runs on both paths so the connection is closed even when a query throws.
                ConnectionString.CloseConnection(Connection);
            }
            if (Done)
            {
                // Only type 'R' rows are listed, within the date range fetched above.
                StringBuilder Condition = new("TYPE = 'R' AND TRANSORT >= '" + Start + "' AND TRANSORT < '" + Finish + "'");
                if (Location > 0)
                {
                    Condition.Append(" AND LOCATION = " + Location.ToString());
                }
                // A document ID of 0 leaves the document type unfiltered, as does People.ID 0 for
                // the party below.
                if (((Document)TTypes.SelectedValue).ID != 0)
                {
                    Condition.Append(" AND DOCUMENT = " + ((Document)TTypes.SelectedValue).ID.ToString());
                }
                if (People.ID != 0)
                {
                    Condition.Append(" AND PEOPLE = " + People.ID.ToString());
                }
                Clauses.Add(FilterKey, Condition.ToString());
            }
			return Clauses;
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                Dictionary<string, string> Clauses = GetFilters();
                // An empty result means GetFilters already reported an error, so the existing
                // filter is kept rather than cleared.
                if (Clauses.Count > 0)
                {
                    // The old clause is removed before the new one is added, because both use the
                    // same FilterKey.
                    CustomerTransGrid.RemoveWhere(FilterKey, true);
                    CustomerTransGrid.AddWhere(FilterKey, Clauses[FilterKey]);
                    CustomerTransGrid.Reset();
                }
            }
            PushFocus();
        }

        private void View_Click(object sender, RoutedEventArgs e)
        {
            if (CustomerTransGrid.HasRows())
            {
                try
                {
                    DocumentClass DocClass = DocumentClass.Regular;
                    int ID = 0;
                    // Both hidden key columns must be readable; a missing value raises
                    // DataReadError, which the catch below shows.
                    FieldValue Value = CustomerTransGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        ID = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    int DocumentID = 0;
                    Value = CustomerTransGrid.GetCurrentFieldValue("DOCUMENT");
                    if (Value.Present)
                    {
                        DocumentID = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // Rows with a non-positive ID or document number are silently skipped.
                    if (ID > 0 && DocumentID > 0)
                    {
                        DocumentView.ViewDocument(Document.GetDocument(DocumentID), DocClass, ID, this, true);
                    }
                }
                catch (Exception Error)
                {
                    ExceptionMessage.ShowError(Error, Title);
                }
            }
            PushFocus();
        }

    }
}
