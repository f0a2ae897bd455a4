/*
 * Manages the property definitions in ONEX.PROPERTY through a browse grid, along with the item
 * lists kept in ONEX.LISTDOMAIN for properties of type "L". Window_Loaded builds the grid and
 * starts the browse. Each repaint calls ShowBuildList, which records the current row's ID in
 * PropertyId and, once loading has finished, reloads the list box through GetListItems and
 * Get_ListItems. Toolbar handlers open the NewProperty, EditProperty and BuildPropertySet dialogs
 * or run ONEX.DELETEPROPERTY. The plus and minus handlers save or delete list items for PropertyId
 * and then reread the list on the same connection.
 */
using System.Windows;

using WPF = System.Windows.Controls;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;

namespace Dorleno.PropertySystem
{
    public partial class PropertySet: Window
    {
        private string Forced = "N";
        /// <summary>
        /// Outcome of the last DeleteProperty call, taken from ExceptionMessage.ShowError when the
        /// call throws; Delete_Click reads it to choose between a forced retry and removing the
        /// grid row.
        /// </summary>
        private ErrorReturnResult ErrorResult = ErrorReturnResult.NoError;
        private int PropertyId = 0;
        /// <summary>
        /// ID of the property last created through New_Click; it stays 0 until a NewProperty dialog
        /// finishes with Done set.
        /// </summary>
        public int LastID = 0;
        /// <summary>
        /// False while the grid first starts, so repaint calls to ShowBuildList skip the database
        /// query; Window_Loaded sets it and then runs ShowBuildList itself.
        /// </summary>
        private bool Started = false;

        public PropertySet()
        {
            InitializeComponent();

            CommonProperties.SetWindowProperties(this);
        }
        //-------------------------------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            BuildPropertySets.ToolTip = "Add Properties to\nAccounts, Goods, Services, Projects, Work Orders, Production etc.";
            // If column setup or the first browse throws, the window is invalidated and the error
            // shown; the handlers that touch data each check IsValid before acting.
            try
            {
                StartGrid();
                // Matches the list border's height to the grid's current rendered height.
                ListBorder.Height = PropertySetGrid.ActualHeight;
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            // Set even when StartGrid threw, so the explicit ShowBuildList call below runs either
            // way.
            Started = true;

            // Repeats the repaint callback now that Started is true, so the list box is filled for
            // the row the grid opened on.
            ShowBuildList(PropertySetGrid);

            PushFocus();
        }
        //-------------------------------------------------------------------------------------------------------
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        //-------------------------------------------------------------------------------------------------------
        public void PushFocus()
        {
            PropertySetGrid.Focus();
        }
        //-------------------------------------------------------------------------------------------------------
        public void StartGrid()
        {
            // Columns are added in this order: NAME (the sort column, which also fills spare
            // width), TYPE, DESCRIPTION, then the hidden ID key and the hidden DECIMALS field,
            // which Edit_Click still reads from the current row.
            DGridColumn Column;
            Column = new DGridColumn(DGridColumnType.TextBox, PropertySetGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Property";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            this.PropertySetGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, PropertySetGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Type";
            Column.Footer = "";
            Column.FieldName = "TYPE";
            Column.CoerceString = Lists.GetPropertyType;
            this.PropertySetGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, PropertySetGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Description";
            Column.Footer = "";
            Column.FieldName = "DESCRIPTION";
            this.PropertySetGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, PropertySetGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // Hidden primary key column; New_Click passes a newly created ID to RepositionNew in
            // text form.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.PropertySetGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, PropertySetGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "D";
            Column.Footer = "";
            Column.FieldName = "DECIMALS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.PropertySetGrid.Columns.Add(Column);

            PropertySetGrid.BrowseData = new SQLBrowse(PropertySetGrid, ConnectionString.Database, "ONEX.PROPERTY", null, null);
            // Set before Start, so paints caused by Start already call ShowBuildList; the Started
            // flag keeps those early calls from querying the database.
            PropertySetGrid.AfterPaintAction = ShowBuildList;
            PropertySetGrid.Start();
        }
        //-------------------------------------------------------------------------------------------------------
        public void ShowBuildList(DGrid Grid)
        {
            // The list panel is cleared and the plus and minus controls disabled first, so an
            // empty grid or a row that is not a list property leaves nothing editable.
            ListProperty.Text = "";
            ListItems.Items.Clear();
            NewItem.Text = "";
            PlusMinusPanel.IsEnabled = false;

            if (PropertySetGrid.HasRows())
            {
                FieldValue IdField = PropertySetGrid.GetCurrentFieldValue("ID");
                FieldValue NameField = PropertySetGrid.GetCurrentFieldValue("NAME");
                FieldValue TypeField = PropertySetGrid.GetCurrentFieldValue("TYPE");

                // All three fields must be present; if any is missing the window is invalidated
                // and PropertyId keeps its previous value.
                if ((IdField.Present) && (TypeField.Present) && (NameField.Present))
                {
                    PropertyId = (int)IdField.Value;
                    // Only a TYPE of "L" enables the list controls; for other types PropertyId is
                    // still updated but the list stays empty.
                    if ((string)TypeField.Value == "L")
                    {
                        PlusMinusPanel.IsEnabled = true;
                        ListProperty.Text = (string)NameField.Value;
                        // Skipped during the first Start so no query runs before loading has
                        // finished.
                        if(Started) GetListItems();
                    }
                }
                else
                {
                    this.Invalidate();
                }
            }
        }
        //-------------------------------------------------------------------------------------------------------
        public void GetListItems()
        {
            // Opens its own connection and closes it in finally even when the query throws;
            // Add_Click and the list delete handler instead pass their already open connection
            // straight to Get_ListItems.
            if (this.IsValid())
            {
                SqlConnection Connection = null;
                try
                {
                    Connection = ConnectionString.GetConnection();

                    Get_ListItems(Connection);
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
        }
        //-------------------------------------------------------------------------------------------------------
        public void Get_ListItems(SqlConnection Connection)
        {
            // Clearing first means a failed query leaves an empty list rather than the previous
            // property's items.
            ListItems.Items.Clear();

            // Parameterized by PropertyId and returned ordered by NAME, so the list box shows
            // items in server sort order.
            SqlCommand Select = 
                new SqlCommand("SELECT NAME "
                  +" FROM ONEX.LISTDOMAIN "
                  +" WHERE PROPERTY = @PROPERTY "
                  +" ORDER BY NAME;", 
                    Connection);
            Select.Parameters.AddWithValue("@PROPERTY", PropertyId);
            DataSet DS = new DataSet();
            SqlDataAdapter DA = new SqlDataAdapter(Select);
            DA.Fill(DS, "T");

            foreach(DataRow DR in DS.Tables["T"].Rows)
            {
                ListItems.Items.Add((string)DR["NAME"]);
            }
            // Selects the first item when any exist, so the minus handler has a target without a
            // click.
            if(ListItems.Items.Count > 0)
            {
                ListItems.SelectedIndex = 0;
            }
        }
        //-------------------------------------------------------------------------------------------------------
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams Params = new IOParams();

                    NewProperty Edit = new NewProperty();
                    Edit.Params = Params;
                    Edit.Owner = this;
                    Edit.ShowDialog();
                    // The dialog writes back into the same IOParams object; when Done is set, its
                    // ID becomes LastID and the grid moves to the new row by that ID as text.
                    if (Edit.Params.Done)
                    {
                        LastID = Params.ID;
                        PropertySetGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }
        //-------------------------------------------------------------------------------------------------------
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // The current row's ID, NAME, TYPE, DECIMALS and DESCRIPTION are copied into
                    // Params; any missing field throws DataReadError, which the catch below shows,
                    // and the dialog is never opened.
                    IOParams Params = new IOParams();

                    FieldValue IdField = PropertySetGrid.GetCurrentFieldValue("ID");
                    if(IdField.Present)
                    {
                        Params.ID = (int)IdField.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    IdField = PropertySetGrid.GetCurrentFieldValue("NAME");
                    if (IdField.Present)
                    {
                        Params.Name = (string)IdField.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    IdField = PropertySetGrid.GetCurrentFieldValue("TYPE");
                    if (IdField.Present)
                    {
                        Params.Type = (string)IdField.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    IdField = PropertySetGrid.GetCurrentFieldValue("DECIMALS");
                    if (IdField.Present)
                    {
                        Params.Decimals = (int)IdField.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    IdField = PropertySetGrid.GetCurrentFieldValue("DESCRIPTION");
                    if (IdField.Present)
                    {
                        Params.Description = (string)IdField.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    EditProperty Edit = new EditProperty();
                    Edit.Params = Params;
                    Edit.Owner = this;
                    Edit.ShowDialog();
                    // A saved edit rereads the grid through RepositionRefresh; when Done is not
                    // set the grid is left as it is.
                    if (Edit.Params.Done)
                    {
                        PropertySetGrid.RepositionRefresh();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }
        //-------------------------------------------------------------------------------------------------------
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if(this.IsValid())
            {
                FieldValue IdField = PropertySetGrid.GetCurrentFieldValue("ID");
                FieldValue NameField = PropertySetGrid.GetCurrentFieldValue("NAME");

                // Both fields are needed: ID for the stored procedure and NAME for the
                // confirmation text.
                if ((IdField.Present) && (NameField.Present))
                {
                    if(MessageBox.Show((string)NameField.Value+"\nDelete this property ?"
                                      ,this.Title
                                      ,MessageBoxButton.YesNo
                                      ,MessageBoxImage.Question)
                                      == MessageBoxResult.Yes)
                    {
                        // The first call sends "N"; if ShowError returns Force, Forced becomes "Y"
                        // and the same ID is deleted again. The row leaves the grid only if the
                        // last call ended with NoError, so a declined or failed retry leaves it in
                        // place.
                        Forced = "N";
                        int ID = (int)IdField.Value;
                        DeleteProperty(ID);
                        if (ErrorResult == ErrorReturnResult.Force)
                        {
                            Forced = "Y";
                            DeleteProperty(ID);
                        }
                        if (ErrorResult == ErrorReturnResult.NoError)
                        {
                            PropertySetGrid.RepositionDelete();
                        }
                    }
                }
            }
            PushFocus();
        }
        //-------------------------------------------------------------------------------------------------------
        public void DeleteProperty(int ID)
        {
            // Reset before each attempt so a successful retry overwrites the earlier Force result.
            ErrorResult = ErrorReturnResult.NoError;
            SqlConnection Connection = null;
            try
            {
                Connection = ConnectionString.GetConnection();
                // Sends the operator and session values from Settings along with the property ID
                // and the current Forced flag.
                SqlCommand Delete = new SqlCommand("EXEC ONEX.DELETEPROPERTY @OPERATOR, @SESSION, @ID, @FORCED; ", Connection);
                Delete.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                Delete.Parameters.AddWithValue("@SESSION", Settings.Session);
                Delete.Parameters.AddWithValue("@ID", ID);
                Delete.Parameters.AddWithValue("@FORCED", Forced);
                Delete.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // The value returned by ShowError becomes ErrorResult, which is how Delete_Click
                // learns whether to retry with Forced set to "Y".
                ErrorResult = ExceptionMessage.ShowError(ex, "Delete Property");
            }
            finally
            {
                ConnectionString.CloseConnection(Connection);
            }
        }
        //-------------------------------------------------------------------------------------------------------
        private void Build_Property_Sets_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // Opens BuildPropertySet modally with no parameters; nothing on this window is
                    // refreshed afterwards.
                    BuildPropertySet Edit = new BuildPropertySet();
                    Edit.Owner = this;
                    Edit.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }
        //-------------------------------------------------------------------------------------------------------
        private void Add_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.IsValid())
            {
                SqlConnection Connection = null;
                try
                {
                    // The text is passed through Utility.GetValidatedSQLText and trimmed; blank
                    // input throws here and is shown by the catch without reaching the database.
                    string NewListItem = Utility.GetValidatedSQLText(NewItem.Text).Trim();
                    if (string.IsNullOrEmpty(NewListItem))
                    {
                        throw new DorlenoException("List item is empty !");
                    }

                    Connection = ConnectionString.GetConnection();
                    SqlCommand Save = new SqlCommand("EXEC ONEX.SAVELISTITEM @OPERATOR, @SESSION, @PROPERTY, @NAME; ", Connection);
                    Save.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Save.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Save.Parameters.AddWithValue("@PROPERTY", PropertyId);
                    Save.Parameters.AddWithValue("@NAME", NewListItem);
                    Save.ExecuteNonQuery();
                    // The entry box is cleared only after the save succeeds, so a rejected item
                    // stays there to be corrected.
                    NewItem.Text = "";

                    // Reloads the list on the still open connection, so the new item appears in
                    // its sorted place and the first item is selected again.
                    Get_ListItems(Connection);
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }
            }
            PushFocus();
        }
        //-------------------------------------------------------------------------------------------------------
        private void Delete_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Needs a selected item; with an empty list or no selection the handler only returns
            // focus to the grid.
            if ((this.IsValid()) && (ListItems.Items.Count > 0) && (ListItems.SelectedIndex >= 0))
            {
                // The item name is captured before the prompt and used both in the question and as
                // @NAME.
                string DeleteItem = (string)ListItems.SelectedItem;

                if (MessageBox.Show("Delete\n" + DeleteItem + "\nfrom list\n" + ListProperty.Text + " ?"
                                  , this.Title
                                  , MessageBoxButton.YesNo
                                  , MessageBoxImage.Question)
                                  == MessageBoxResult.Yes)
                {
                    SqlConnection Connection = null;
                    try
                    {
                        Connection = ConnectionString.GetConnection();

                        SqlCommand Delete
                            = new SqlCommand("EXEC ONEX.DELETELISTITEM @OPERATOR, @SESSION, @PROPERTY, @NAME; ", Connection);
                        Delete.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Delete.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Delete.Parameters.AddWithValue("@PROPERTY", PropertyId);
                        Delete.Parameters.AddWithValue("@NAME", DeleteItem);
                        Delete.ExecuteNonQuery();

                        // Reloading also resets the selection to the first remaining item, if any.
                        Get_ListItems(Connection);
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }
                }
            }
            PushFocus();
        }
        //-------------------------------------------------------------------------------------------------------
        //-------------------------------------------------------------------------------------------------------
    }
}
