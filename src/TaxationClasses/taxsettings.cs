/*
 * A WPF window that maintains tax configuration. Its top part saves the global tax system choice
 * (GST or VAT), the TIN label and number, and the tax expense entity through the
 * ONEX.SAVETAXSYSTEM procedure, then pushes the saved values into Settings. Below that sit six
 * browse grids: supply types, components, relations, rates, rules and adjustments. Each grid is
 * built the first time it gets focus, and only after Window_Loaded has set Started and opened
 * CommonConnection, which every grid's SQLBrowse shares. New and Edit handlers pass an IOParams
 * object to a modal editor and reposition the grid when the editor reports Done. Delete handlers
 * ask for confirmation, run a delete procedure on a separate connection, and drop the grid row
 * only if that call succeeded.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Windows.Controls.Primitives;

namespace Dorleno.TaxationClasses
{
    public partial class TaxSettings : Window
    {
        /* Members */
        bool Started, IsSupplyTypesStarted, IsComponentsStarted, IsRelationsStarted, IsMainTaxStarted, IsRuleStarted, IsAdjustStarted;
        /// <summary>
        /// Opened in Window_Loaded and handed to every SQLBrowse, so all six grids read through
        /// this one connection. Saves and deletes open their own short-lived connections instead.
        /// It is closed in Window_Unloaded.
        /// </summary>
        SqlConnection CommonConnection;

        /* Constructor */
        public TaxSettings()
        {
            InitializeComponent();
            // Runs after InitializeComponent, so the named controls already exist when the shared
            // window properties are applied.
            CommonProperties.SetWindowProperties(this);
        }

        /* Windows Methods and Events */
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Everything that reads Settings and opens the shared connection sits in one try
            // block. A failure at any step skips the remaining assignments and goes straight to
            // the error report.
            try
            {
                /* Headers */
                GstComp.Header = Settings.Global.TaxSystem + " Components";
                GstRates.Header = Settings.Global.TaxSystem + " Rates";
                /*-------------------------Load Global choice-------------------------------------*/
                CommonConnection = ConnectionString.GetConnection();
                // Only the VAT case is set explicitly. For any other TaxSystem value the radio
                // buttons keep their initial state from the markup.
                if (Settings.Global.TaxSystem == "VAT") VAT.IsChecked = true;
                // An empty or null stored TIN label falls back to the literal "TIN". TIN_LostFocus
                // applies the same fallback.
                TinName.Text = !String.IsNullOrEmpty(Settings.Global.TINName) ? Settings.Global.TINName : "TIN";
                Tin.Text = Settings.Global.TIN;                
                // The expense picker gets both its ID and its display name, so the current
                // selection shows without a lookup.
                Expense.ID = Settings.TaxExpense;
                Expense.EntityName = Settings.Global.TaxExpenseName;
            }
            catch (Exception Ex)
            {
            // Invalidate is called before the error is shown. Every save, new, edit and delete
            // handler below first tests IsValid before doing anything.
            this.Invalidate(); ExceptionMessage.ShowError(Ex, Title);
            }
            // Started is set after the try/catch, so it becomes true whether or not the load
            // succeeded. From then on, the first focus of each grid area builds that grid.
            Started = true;
        }
        void Window_Unloaded(object sender, RoutedEventArgs e)
        {
            // CommonConnection is null if GetConnection never ran or threw during Window_Loaded.
            // In that case there is nothing to close.
            if (CommonConnection != null) ConnectionString.CloseConnection(CommonConnection);
        }
        void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Builds the delete confirmation text by appending a question line to the caller's
        /// description. For example, "GST Component : X" becomes "GST Component : X\nAre you sure
        /// you want to delete this ?".
        /// </summary>
        private string GetMessage(string Message)
        {
            Message += "\nAre you sure you want to delete this ?";
            return Message;
        }
        /// <summary>
        /// A mouse button on the TIN label unlocks it for editing and moves focus into it. Editing
        /// ends when TIN_LostFocus locks it again.
        /// </summary>
        void TIN_Change(object sender, MouseButtonEventArgs e)
        {
            TinName.IsReadOnly = false;
            TinName.Focus();
        }
        void TIN_LostFocus(object sender, RoutedEventArgs e)
        {
            // The label is locked again as soon as focus leaves, so it is only editable between a
            // TIN_Change click and the next focus loss.
            TinName.IsReadOnly = true;
            if (String.IsNullOrEmpty(TinName.Text))
            {
                // A cleared label is not kept. It reverts to the stored TIN name, or to "TIN" if
                // none is stored, so the save never sends an empty label from this path.
                TinName.Text = !String.IsNullOrEmpty(Settings.Global.TINName) ? Settings.Global.TINName : "TIN";
            }
        }

        /* Tax System Events */
        void TaxSystemSaveClick(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                // Result becomes true only if ExecuteNonQuery returns without throwing. Settings
                // are updated only in that case.
                bool Result = false;
                SqlConnection mConnection = null;
                try
                {
                    // The save uses its own connection rather than CommonConnection. The finally
                    // block closes it on both success and failure.
                    mConnection = ConnectionString.GetConnection();
                    // The tax system goes to the procedure as a single letter: "G" when the GST
                    // button is checked, otherwise "V". The label and number are passed through
                    // GetValidatedSQLText and trimmed.
                    SqlCommand cmdUpdate = new SqlCommand(
                        "EXEC ONEX.SAVETAXSYSTEM " +
                        "@OPERATOR, @SESSION, @LOCATION, " +
                        "@TAXSYSTEM, @TINNAME, @TIN, @EXPENSE; ", mConnection)
                    {
                        Parameters =
                        {
                            new SqlParameter("@OPERATOR", Settings.Operator),
                            new SqlParameter("@SESSION", Settings.Session),
                            new SqlParameter("@LOCATION", Settings.Location),
                            new SqlParameter("@TAXSYSTEM", GST.IsChecked == true ?  "G" : "V"),
                            new SqlParameter("@TINNAME", TinName.Text.GetValidatedSQLText().Trim()),
                            new SqlParameter("@TIN", Tin.Text.GetValidatedSQLText().Trim()),
                            new SqlParameter("@EXPENSE", Expense.ID)
                        }
                    };
                    // If this call throws, the catch invalidates the window and shows the error.
                    // Result stays false, so none of the in-memory settings change.
                    cmdUpdate.ExecuteNonQuery();
                    Result = true;
                }
                catch (Exception Ex)
                {this.Invalidate(); ExceptionMessage.ShowError(Ex, Title); }
                finally { ConnectionString.CloseConnection(mConnection); }
                // The in-memory settings are changed only after the database accepted the save, so
                // the window never reports a tax system that was not stored.
                if (Result)
                {
                    // The stored tax system name is taken from the radio button's Content text,
                    // not from the "G"/"V" code sent to the database.
                    Settings.Country.TaxSystem = GST.IsChecked == true ? (string)GST.Content : (string)VAT.Content;
                    Settings.TIN = Tin.Text;
                    Settings.Country.TINName = TinName.Text.Trim();
                    Settings.TaxExpense = Expense.ID;
                    Settings.TaxExpenseName = Expense.EntityName;
                    // NotifyChange runs after all the settings are assigned. The confirmation
                    // message then reads Settings.Global.TaxSystem, which reflects the values just
                    // written.
                    Settings.Global.NotifyChange();
                    MessageBox.Show("Tax System is saved as " + Settings.Global.TaxSystem + ".", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
        }

        /* Supply Types Tab Events */
        public void StartSupplyTypesGrid()
        {
            // Columns are added before BrowseData is assigned and Start is called. NAME is the
            // sort column and DESCRIPTION fills the remaining width.
            DGridColumn mColumn = new DGridColumn(DGridColumnType.TextBox, SupplyTypeGrid)
            {
                DataType = DGridDataType.String, Header = "Legal Name", Footer = "",
                FieldName = "NAME", IsSortColumn = true                
            };
            SupplyTypeGrid.Columns.Add(mColumn);

            mColumn = new DGridColumn(DGridColumnType.TextBox, SupplyTypeGrid)
            {
                DataType = DGridDataType.String, Header = "Description", Footer = "",
                FieldName = "DESCRIPTION", FillGrid = true
            };
            SupplyTypeGrid.Columns.Add(mColumn);

            // The hidden ID column is the primary key. SupplyType_Edit reads it with
            // GetCurrentFieldValue("ID"), so removing it would make editing fail with
            // DataReadError.
            mColumn = new DGridColumn(DGridColumnType.TextBox, SupplyTypeGrid)
            {
                DataType = DGridDataType.Integer, Header = "ID", Footer = "",
                FieldName = "ID", IsPrimaryKey = true, Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };
            SupplyTypeGrid.Columns.Add(mColumn);

            // The browse source reads ONEX.SUPPLYTYPE through the shared CommonConnection. Start
            // is called only after the columns and source are in place.
            SupplyTypeGrid.BrowseData = new SQLBrowse(
                SupplyTypeGrid, ConnectionString.Database, "ONEX.SUPPLYTYPE", CommonConnection);
            SupplyTypeGrid.Start();
        }
        void ST_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focus that arrives before Window_Loaded has finished is ignored. The flag is set
            // only after StartSupplyTypesGrid returns, so a start that throws will be attempted
            // again on the next focus.
            if (Started && !IsSupplyTypesStarted)
            {
                StartSupplyTypesGrid();
                IsSupplyTypesStarted = true;
            }
        }
        void SupplyType_New(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
                try
                {
                    // A new record starts with a fresh IOParams that has no ID. The editor is
                    // expected to set Done and the new ID in this same object.
                    IOParams Params = new IOParams(); EditSupplyType mWindow = new EditSupplyType { Params = Params, Owner = this };
                    mWindow.ShowDialog();
                    if (Params.Done)
                    {
                        // The grid moves to the row whose primary key matches the new ID, passed
                        // as a string.
                        SupplyTypeGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
            // Focus returns to the grid whether the dialog was saved, cancelled or failed.
            SupplyTypeGrid.Focus();
        }
        void SupplyType_Edit(object sender, RoutedEventArgs e)
        {
            // Editing needs at least one row, because the current row's ID is read next.
            if (this.IsValid() && SupplyTypeGrid.HasRows())
                try
                {
                    IOParams Params = new IOParams();
                    // A missing ID value throws DorlenoException. The catch below shows it, so the
                    // editor never opens without an ID.
                    FieldValue CellValue = SupplyTypeGrid.GetCurrentFieldValue("ID");
                    if (CellValue.Present) Params.ID = (int)CellValue.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    EditSupplyType mWindow = new EditSupplyType { Params = Params, Owner = this};
                    mWindow.ShowDialog();
                    // mWindow.Params is the same IOParams object that was passed in. Done
                    // therefore reflects what the editor did.
                    if (mWindow.Params.Done)
                    {
                        // RepositionRefresh reloads the grid after an edit, instead of moving to a
                        // new row as the New path does.
                        SupplyTypeGrid.RepositionRefresh();
                    }
                }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
            SupplyTypeGrid.Focus();
        }

        /* Components Tab Events */
        public void StartComponentsGrid()
        {
            // The component grid has name, two Y/N flags, short name and a hidden ID key. The ID
            // is used by Edit and Delete, and NAME is used by Delete for its messages.
            DGridColumn mColumn = new DGridColumn(DGridColumnType.TextBox, TaxTypeGrid)
            {
                DataType = DGridDataType.String, Header = "Name", Footer = "",
                FieldName = "NAME", IsSortColumn = true, FillGrid = true
            };
            TaxTypeGrid.Columns.Add(mColumn);

            mColumn = new DGridColumn(DGridColumnType.CheckBox, TaxTypeGrid)
            {
                Header = "E", ToolTip = "Enabled", Footer = "",
                FieldName = "ACTIVE", 
                GetBool = (b) => { return b == "Y" ? true:false; },
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center
            };
            TaxTypeGrid.Columns.Add(mColumn);

            mColumn = new DGridColumn(DGridColumnType.CheckBox, TaxTypeGrid)
            {
                Header = "C", ToolTip = "Cess", Footer = "",
                FieldName = "CESS",
                GetBool = (b) => { return b == "Y" ? true:false; },
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center
            };
            TaxTypeGrid.Columns.Add(mColumn);

            mColumn = new DGridColumn(DGridColumnType.TextBox, TaxTypeGrid)
            {
                DataType = DGridDataType.String, Header = "Short Name", Footer = "",
                FieldName = "SHORTNAME"
            };
            TaxTypeGrid.Columns.Add(mColumn);

            mColumn = new DGridColumn(DGridColumnType.TextBox, TaxTypeGrid)
            {
                DataType = DGridDataType.Integer, Header = "ID", Footer = "",
                FieldName = "ID", IsPrimaryKey = true, Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };
            TaxTypeGrid.Columns.Add(mColumn);

            // Like the other grids, this one browses ONEX.TAXTYPE through the shared connection
            // opened at load.
            TaxTypeGrid.BrowseData = new SQLBrowse(TaxTypeGrid, ConnectionString.Database, "ONEX.TAXTYPE", CommonConnection);
            TaxTypeGrid.Start();            
        }
        void CO_GotFocus(object sender, RoutedEventArgs e)
        {
            // Builds the components grid once, on its first focus after load.
            if (Started && !IsComponentsStarted)
            {
                StartComponentsGrid();
                IsComponentsStarted = true;
            }
        }
        void New_TaxType(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
                try
                {
                    // Follows the same new-record pattern as SupplyType_New, using the
                    // NewEditTaxType editor.
                    IOParams Params = new IOParams(); NewEditTaxType mWindow = new NewEditTaxType { Params = Params, Owner = this };
                    mWindow.ShowDialog();
                    if (Params.Done)
                    {
                        TaxTypeGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
            TaxTypeGrid.Focus();
        }
        void Edit_TaxType(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && TaxTypeGrid.HasRows())
                try
                {
                    IOParams Params = new IOParams();
                    // The selected row's ID is required. Without it, DataReadError is raised and
                    // shown, and the editor is not opened.
                    FieldValue CellValue = TaxTypeGrid.GetCurrentFieldValue("ID");
                    if (CellValue.Present) Params.ID = (int)CellValue.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    NewEditTaxType mWindow = new NewEditTaxType { Params = Params, Owner = this };
                    mWindow.ShowDialog();
                    if (Params.Done)
                    {
                        TaxTypeGrid.RepositionRefresh();
                    }
                }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
            TaxTypeGrid.Focus();
        }
        void Delete_TaxType(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && TaxTypeGrid.HasRows())
                try
                {
                    // Error holds the row's name. It is used in the confirmation text, as the
                    // dialog caption, and later as the caption for any delete error.
                    int ID = 0; string Error = "";
                    FieldValue CellValue = TaxTypeGrid.GetCurrentFieldValue("ID");
                    if (CellValue.Present) ID = (int)CellValue.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    // Both ID and NAME must be readable before the user is asked. Either one
                    // missing raises DataReadError.
                    CellValue = TaxTypeGrid.GetCurrentFieldValue("NAME");
                    if (CellValue.Present) Error = (string)CellValue.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    // With tax system "GST" and a row named X, the question reads "GST Component :
                    // X" plus the confirmation line, under the caption "Delete X". Only a Yes
                    // answer runs the delete.
                    if (MessageBox.Show(GetMessage(Settings.Global.TaxSystem + " Component : " + Error), "Delete " + Error,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) DeleteTaxType(ID, Error);
                }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
            TaxTypeGrid.Focus();
        }
        void DeleteTaxType(int ID, string TaxType)
        {
            // Result starts as NoError. It is replaced by whatever ShowError returns if the delete
            // throws, and the grid row is removed only while it is still NoError.
            ErrorReturnResult Result = ErrorReturnResult.NoError;
            SqlConnection mConnection = null;
            try
            {
                mConnection = ConnectionString.GetConnection();
                // CommandTimeout 0 tells ADO.NET to wait without limit for the delete procedure.
                SqlCommand cmdDelete = new SqlCommand(
                    "EXEC ONEX.DELETETAXTYPE " +
                    "@OPERATOR, @SESSION, @ID; ", mConnection)
                { CommandTimeout = 0,
                    Parameters =
                    {
                        new SqlParameter("@OPERATOR", Settings.Operator),
                        new SqlParameter("@SESSION", Settings.Session),
                        new SqlParameter("@ID", ID)
                    }
                };
                // The procedure receives the operator, the session and the row ID. Any refusal
                // from the database surfaces here as an exception.
                cmdDelete.ExecuteNonQuery();
            }
            catch (Exception Ex) { Result = ExceptionMessage.ShowError(Ex, TaxType); }
            finally { ConnectionString.CloseConnection(mConnection); }
            if (Result == ErrorReturnResult.NoError)
            {
                // RepositionDelete runs only after a successful delete. It updates the grid
                // without a database round trip from this method.
                TaxTypeGrid.RepositionDelete();
            }
        }

        /* Relations Tab Events */
        public void StartRelationsGrid()
        {
            // Unlike the other grids, the relation ID is visible here rather than hidden. It is
            // still the primary key used by Edit and Delete.
            DGridColumn mColumn = new DGridColumn(DGridColumnType.TextBox, RelationGrid)
            {
                DataType = DGridDataType.Integer, Header = "ID", Footer = "",
                FieldName = "ID", IsPrimaryKey = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };
            RelationGrid.Columns.Add(mColumn);

            // The name column has a fixed width of 360 and does not fill the grid.
            mColumn = new DGridColumn(DGridColumnType.TextBox, RelationGrid)
            {
                DataType = DGridDataType.String, Header = "Name", Footer = "",
                FieldName = "NAME", IsSortColumn = true, Width = 360
            };
            RelationGrid.Columns.Add(mColumn);

            // This grid browses ONEX.RELATION through the shared connection.
            RelationGrid.BrowseData = new SQLBrowse(
                RelationGrid, ConnectionString.Database, "ONEX.RELATION", CommonConnection);
            RelationGrid.Start();
        }
        void RL_GotFocus(object sender, RoutedEventArgs e)
        {
            // Builds the relations grid once, on its first focus after load.
            if (Started && !IsRelationsStarted)
            {
                StartRelationsGrid();
                IsRelationsStarted = true;
            }
        }
        void New_Relation(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
                try
                {
                    // Opens NewEditRelation for a new record and, on Done, moves the grid to the
                    // returned ID.
                    IOParams Params = new IOParams(); NewEditRelation mWindow = new NewEditRelation { Params = Params, Owner = this };
                    mWindow.ShowDialog();
                    if (Params.Done)
                    {
                        RelationGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
            RelationGrid.Focus();
        }
        void Edit_Relation(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && RelationGrid.HasRows())
                try
                {
                    IOParams Params = new IOParams();
                    FieldValue CellValue = RelationGrid.GetCurrentFieldValue("ID");
                    // The relation ID is required. Without it, DataReadError is shown and the
                    // editor is not opened.
                    if (CellValue.Present) Params.ID = (int)CellValue.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    NewEditRelation mWindow = new NewEditRelation { Params = Params, Owner = this };
                    mWindow.ShowDialog();
                    if (Params.Done)
                    {
                        RelationGrid.RepositionRefresh();
                    }
                }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
            RelationGrid.Focus();
        }
        void Delete_Relation(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && RelationGrid.HasRows())
                try
                {
                    // ID and NAME of the selected relation are read before confirming. NAME is
                    // used in both the question and the caption.
                    int ID = 0; string Error = "";
                    FieldValue CellValue = RelationGrid.GetCurrentFieldValue("ID");
                    if (CellValue.Present) ID = (int)CellValue.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    CellValue = RelationGrid.GetCurrentFieldValue("NAME");
                    if (CellValue.Present) Error = (string)CellValue.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    // The question is built from a fixed prefix, the relation name, and the line
                    // added by GetMessage. Only Yes calls DeleteRelation.
                    if (MessageBox.Show(GetMessage("Ralation : " + Error), "Delete " + Error,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) DeleteRelation(ID, Error);
                }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
            RelationGrid.Focus();
        }
        void DeleteRelation(int ID, string Relation)
        {
            // Follows the same pattern as DeleteTaxType: only a NoError result removes the row
            // from the grid.
            ErrorReturnResult Result = ErrorReturnResult.NoError;
            SqlConnection mConnection = null;
            try
            {
                mConnection = ConnectionString.GetConnection();
                // Runs ONEX.DELETERELATION with no command timeout, on its own connection, which
                // is closed in finally.
                SqlCommand cmdDelete = new SqlCommand(
                    "EXEC ONEX.DELETERELATION " +
                    "@OPERATOR, @SESSION, @ID; ", mConnection)
                { CommandTimeout = 0,
                    Parameters =
                    {
                        new SqlParameter("@OPERATOR", Settings.Operator),
                        new SqlParameter("@SESSION", Settings.Session),
                        new SqlParameter("@ID", ID)
                    }
                };
                cmdDelete.ExecuteNonQuery();
            }
            catch (Exception Ex) { Result = ExceptionMessage.ShowError(Ex, Relation); }
            finally { ConnectionString.CloseConnection(mConnection); }
            if (Result == ErrorReturnResult.NoError)
            {
                RelationGrid.RepositionDelete();
            }
        }

        /* Rates Tab Events */
        public void StartMainTaxGrid()
        {
            // The rates grid keeps only a hidden ID key and a name that both sorts and fills the
            // width.
            DGridColumn mColumn = new DGridColumn(DGridColumnType.TextBox, MainTaxGrid)
            {
                DataType = DGridDataType.Integer, Header = "ID", Footer = "",
                FieldName = "ID", IsPrimaryKey = true, Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };
            MainTaxGrid.Columns.Add(mColumn);

            mColumn = new DGridColumn(DGridColumnType.TextBox, MainTaxGrid)
            {
                DataType = DGridDataType.String, Header = "Name", Footer = "",
                FieldName = "NAME", IsSortColumn = true, FillGrid = true
            };
            MainTaxGrid.Columns.Add(mColumn);

            // This grid browses ONEX.MAINTAX through the shared connection.
            MainTaxGrid.BrowseData = new SQLBrowse(MainTaxGrid, ConnectionString.Database, "ONEX.MAINTAX", CommonConnection);
            MainTaxGrid.Start();
        }
        void MT_GotFocus(object sender, RoutedEventArgs e)
        {
            // Builds the rates grid once, on its first focus after load.
            if (Started && !IsMainTaxStarted)
            {
                StartMainTaxGrid();
                IsMainTaxStarted = true;
            }
        }
        void New_MainTax(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
                try
                {
                    // Opens NewEditMainTax for a new rate and moves the grid to the returned ID on
                    // Done.
                    IOParams Params = new IOParams(); NewEditMainTax mWindow = new NewEditMainTax { Params = Params, Owner = this };
                    mWindow.ShowDialog();
                    if (Params.Done)
                    {
                        MainTaxGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
            MainTaxGrid.Focus();
        }
        void Edit_MainTax(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && MainTaxGrid.HasRows())
                try
                {
                    IOParams Params = new IOParams();
                    FieldValue CellValue = MainTaxGrid.GetCurrentFieldValue("ID");
                    // The rate ID is required. Without it, DataReadError is shown and the editor
                    // is not opened.
                    if (CellValue.Present) Params.ID = (int)CellValue.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    NewEditMainTax mWindow = new NewEditMainTax { Params = Params, Owner = this };
                    mWindow.ShowDialog();
                    if (Params.Done)
                    {
                        MainTaxGrid.RepositionRefresh();
                    }
                }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
            MainTaxGrid.Focus();
        }
        void Delete_MainTax(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && MainTaxGrid.HasRows())
                try
                {
                    // ID and NAME of the selected rate are read before confirming.
                    int ID = 0; string Error = "";
                    FieldValue CellValue = MainTaxGrid.GetCurrentFieldValue("ID");
                    if (CellValue.Present) ID = (int)CellValue.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    CellValue = MainTaxGrid.GetCurrentFieldValue("NAME");
                    if (CellValue.Present) Error = (string)CellValue.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    // For example, with tax system "VAT" and rate X, the question starts "VAT Rate
                    // : X". Only Yes calls DeleteMainTax.
                    if (MessageBox.Show(GetMessage(Settings.Global.TaxSystem + " Rate : " + Error), "Delete " + Error,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) DeleteMainTax(ID, Error);
                }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
            MainTaxGrid.Focus();
        }
        void DeleteMainTax(int ID, string MainTax)
        {
            // The grid row is removed only if the delete procedure raised no error.
            ErrorReturnResult Result = ErrorReturnResult.NoError;
            SqlConnection mConnection = null;
            try
            {
                mConnection = ConnectionString.GetConnection();
                // Runs ONEX.DELETEMAINTAX with no command timeout, on its own connection, which is
                // closed in finally.
                SqlCommand cmdDelete = new SqlCommand(
                    "EXEC ONEX.DELETEMAINTAX " +
                    "@OPERATOR, @SESSION, @ID; ", mConnection)
                {
                    CommandTimeout = 0,
                    Parameters =
                    {
                        new SqlParameter("@OPERATOR", Settings.Operator),
                        new SqlParameter("@SESSION", Settings.Session),
                        new SqlParameter("@ID", ID)
                    }
                };
                cmdDelete.ExecuteNonQuery();
            }
            catch (Exception Ex) { Result = ExceptionMessage.ShowError(Ex, MainTax); }
            finally { ConnectionString.CloseConnection(mConnection); }
            if (Result == ErrorReturnResult.NoError)
            {
                MainTaxGrid.RepositionDelete();
            }
        }

        /* Tax Rules Tab Events */
        public void StartRuleGrid()
        {
            // Rules sort by RULENUMBER. Delete_Rule also uses that value, not a name, as its
            // label.
            DGridColumn mColumn = new DGridColumn(DGridColumnType.TextBox, RuleGrid)
            {
                DataType = DGridDataType.String, Header = "Section or Rule", Footer = "",
                FieldName = "RULENUMBER", IsSortColumn = true
            };
            RuleGrid.Columns.Add(mColumn);

            mColumn = new DGridColumn(DGridColumnType.TextBox, RuleGrid)
            {
                DataType = DGridDataType.String, Header = "Description", Footer = "",
                FieldName = "DESCRIPTION", FillGrid = true
            };
            RuleGrid.Columns.Add(mColumn);

            mColumn = new DGridColumn(DGridColumnType.TextBox, RuleGrid)
            {
                DataType = DGridDataType.Integer, Header = "ID", Footer = "",
                FieldName = "ID", IsPrimaryKey = true, Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };
            RuleGrid.Columns.Add(mColumn);
            
            // This grid browses ONEX.TAXRULE through the shared connection.
            RuleGrid.BrowseData = new SQLBrowse(RuleGrid, ConnectionString.Database, "ONEX.TAXRULE", CommonConnection);
            RuleGrid.Start();
        }
        void RU_GotFocus(object sender, RoutedEventArgs e)
        {
            // Builds the rules grid once, on its first focus after load.
            if (Started && !IsRuleStarted)
            {
                StartRuleGrid();
                IsRuleStarted = true;
            }
        }
        void New_Rule(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
                try
                {
                    // Opens NewEditRule for a new rule and moves the grid to the returned ID on
                    // Done.
                    IOParams Params = new IOParams(); NewEditRule mWindow = new NewEditRule { Params = Params, Owner = this };
                    mWindow.ShowDialog();
                    if (Params.Done)
                    {
                        RuleGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
            RuleGrid.Focus();
        }
        void Edit_Rule(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && RuleGrid.HasRows())
                try
                {
                    IOParams Params = new IOParams();
                    FieldValue CellValue = RuleGrid.GetCurrentFieldValue("ID");
                    // The rule ID is required. Without it, DataReadError is shown and the editor
                    // is not opened.
                    if (CellValue.Present) Params.ID = (int)CellValue.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    NewEditRule mWindow = new NewEditRule { Params = Params, Owner = this };
                    mWindow.ShowDialog();
                    if (Params.Done)
                    {
                        RuleGrid.RepositionRefresh();
                    }
                }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
            RuleGrid.Focus();
        }
        void Delete_Rule(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && RuleGrid.HasRows())
                try
                {
                    int ID = 0; string Error = "";
                    FieldValue CellValue = RuleGrid.GetCurrentFieldValue("ID");
                    if (CellValue.Present) ID = (int)CellValue.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    // The rule number, not a description, is read as the label for the
                    // confirmation and for any error caption.
                    CellValue = RuleGrid.GetCurrentFieldValue("RULENUMBER");
                    if (CellValue.Present) Error = (string)CellValue.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    // The question is just the rule number followed by the confirmation line, with
                    // no type prefix as the other grids use.
                    if (MessageBox.Show(GetMessage(Error), "Delete " + Error,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) DeleteRule(ID, Error);
                }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
            RuleGrid.Focus();
        }
        void DeleteRule(int ID, string Rule)
        {
            // The grid row is removed only if the delete procedure raised no error.
            ErrorReturnResult Result = ErrorReturnResult.NoError;
            SqlConnection mConnection = null;
            try
            {
                mConnection = ConnectionString.GetConnection();
                // Runs ONEX.DELETERULE with no command timeout, on its own connection, which is
                // closed in finally.
                SqlCommand cmdDelete = new SqlCommand(
                    "EXEC ONEX.DELETERULE " +
                    "@OPERATOR, @SESSION, @ID; ", mConnection)
                {
                    CommandTimeout = 0,
                    Parameters =
                    {
                        new SqlParameter("@OPERATOR", Settings.Operator),
                        new SqlParameter("@SESSION", Settings.Session),
                        new SqlParameter("@ID", ID)
                    }
                };
                cmdDelete.ExecuteNonQuery();
            }
            catch (Exception Ex) { Result = ExceptionMessage.ShowError(Ex, Rule); }
            finally { ConnectionString.CloseConnection(mConnection); }
            if (Result == ErrorReturnResult.NoError)
            {
                RuleGrid.RepositionDelete();
            }
        }

        /* Adjustments Tab Events */
        public void StartAdjustGrid()
        {
            // Adjustments show a name, two coded columns turned into words, and a hidden ID key.
            DGridColumn mColumn = new DGridColumn(DGridColumnType.TextBox, AdjustGrid)
            {
                DataType = DGridDataType.String, Header = "Name", Footer = "",
                FieldName = "NAME", IsSortColumn = true, FillGrid = true
            };
            AdjustGrid.Columns.Add(mColumn);

            mColumn = new DGridColumn(DGridColumnType.TextBox, AdjustGrid)
            {
                DataType = DGridDataType.String, Header = "Applied To", Footer = "",
                FieldName = "INOUT", 
                CoerceString = g => { return g == "I" ? "Inwards Tax" : "Outwards Tax"; }
            };
            AdjustGrid.Columns.Add(mColumn);

            mColumn = new DGridColumn(DGridColumnType.TextBox, AdjustGrid)
            {
                DataType = DGridDataType.String, Header = "Effect", Footer = "",
                FieldName = "CHANGE",
                CoerceString = g => { return g == "I" ? "Increase" : "Decrease"; }

            };            
            AdjustGrid.Columns.Add(mColumn);

            mColumn = new DGridColumn(DGridColumnType.TextBox, AdjustGrid)
            {
                DataType = DGridDataType.Integer, Header = "ID", Footer = "",
                FieldName = "ID", IsPrimaryKey = true, Hidden = true,
                HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right
            };
            AdjustGrid.Columns.Add(mColumn);

            // This grid browses ONEX.TAXADJUSTMENT through the shared connection.
            AdjustGrid.BrowseData = new SQLBrowse(
                AdjustGrid, ConnectionString.Database, "ONEX.TAXADJUSTMENT", CommonConnection);
            AdjustGrid.Start();
        }
        void AJ_GotFocus(object sender, RoutedEventArgs e)
        {
            // Builds the adjustments grid once, on its first focus after load.
            if (Started && !IsAdjustStarted)
            {
                StartAdjustGrid();
                IsAdjustStarted = true;
            }
        }
        void New_Adjustment(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
                try
                {
                    // Opens NewEditAdjustment for a new adjustment and moves the grid to the
                    // returned ID on Done.
                    IOParams Params = new IOParams(); NewEditAdjustment mWindow = new NewEditAdjustment { Params = Params, Owner = this };
                    mWindow.ShowDialog();
                    if (Params.Done)
                    {
                        AdjustGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
            AdjustGrid.Focus();
        }
        void Edit_Adjustment(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && AdjustGrid.HasRows())
                try
                {
                    IOParams Params = new IOParams();
                    FieldValue CellValue = AdjustGrid.GetCurrentFieldValue("ID");
                    // The adjustment ID is required. Without it, DataReadError is shown and the
                    // editor is not opened.
                    if (CellValue.Present) Params.ID = (int)CellValue.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    NewEditAdjustment mWindow = new NewEditAdjustment { Params = Params, Owner = this };
                    mWindow.ShowDialog();
                    if (Params.Done)
                    {
                        AdjustGrid.RepositionRefresh();
                    }
                }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
            AdjustGrid.Focus();
        }
        void Delete_Adjustment(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && AdjustGrid.HasRows())
                try
                {
                    // ID and NAME of the selected adjustment are read before confirming. Either
                    // one missing raises DataReadError.
                    int ID = 0; string Error = "";
                    FieldValue CellValue = AdjustGrid.GetCurrentFieldValue("ID");
                    if (CellValue.Present) ID = (int)CellValue.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    CellValue = AdjustGrid.GetCurrentFieldValue("NAME");
                    if (CellValue.Present) Error = (string)CellValue.Value;
                    else throw new DorlenoException(ErrorStrings.DataReadError);

                    // The question is the adjustment name followed by the confirmation line. Only
                    // Yes calls DeleteAdjustment.
                    if (MessageBox.Show(GetMessage(Error), "Delete " + Error,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) DeleteAdjustment(ID, Error);
                }
                catch (Exception Ex) { ExceptionMessage.ShowError(Ex, Title); }
            AdjustGrid.Focus();
        }
        void DeleteAdjustment(int ID, string Adjust)
        {
            // The grid row is removed only if the delete procedure raised no error.
            ErrorReturnResult Result = ErrorReturnResult.NoError;
            SqlConnection mConnection = null;
            try
            {
                mConnection = ConnectionString.GetConnection();
                // Runs ONEX.DELETEADJUSTMENT with no command timeout, on its own connection, which
                // is closed in finally.
                SqlCommand cmdDelete = new SqlCommand(
                    "EXEC ONEX.DELETEADJUSTMENT " +
                    "@OPERATOR, @SESSION, @ID; ", mConnection)
                { CommandTimeout = 0,
                    Parameters =
                    {
                        new SqlParameter("@OPERATOR", Settings.Operator),
                        new SqlParameter("@SESSION", Settings.Session),
                        new SqlParameter("@ID", ID)
                    }
                };
                cmdDelete.ExecuteNonQuery();
            }
            catch (Exception Ex) { Result = ExceptionMessage.ShowError(Ex, Adjust); }
            finally { ConnectionString.CloseConnection(mConnection); }
            if (Result == ErrorReturnResult.NoError)
            {
                // RepositionDelete runs only after a successful delete, keeping the grid in step
                // with the database.
                AdjustGrid.RepositionDelete();
            }
        }
    }
}
