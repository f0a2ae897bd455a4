/*
 * Maintains attributes and their allowed values in two linked grids. The left grid browses
 * ONEX.ATTRIBUTE; the right grid browses ONEX.ATTRIBUTEDOMAIN, filtered to the attribute under the
 * left cursor. Each time the attribute grid paints, ShowValues rewrites the value grid's filter
 * and resets it, so moving through attributes keeps the right grid in step. New and Edit on either
 * side open a dialog with a fresh IOParams and act on the grid only when Done comes back set.
 * Delete asks for confirmation, runs a stored procedure with the operator and session, and updates
 * the grid only after it succeeds.
 */
using System;
using System.Windows;
using Microsoft.Data.SqlClient;
using Microsoft.Win32;

namespace Dorleno.Goods
{
    public partial class Attributes : Window
    {
        /// <summary>
        /// Stays zero unless a value was created while the window was open; then it holds the most
        /// recent new value's ID, which callers read after ShowDialog returns.
        /// </summary>
        public int LastID;
        /// <summary>
        /// Callers may set ID before showing the window to open it on that attribute; a value of
        /// zero or less leaves the grid's default position.
        /// </summary>
        public IOParams Params = new IOParams();

        public Attributes()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                if (Params.ID > 0)
                    AttributeGrid.RepositionNew(Params.ID.ToString());
            }

            catch (Exception excp)
            {
                this.Invalidate(); ExceptionMessage.ShowError(excp, Title);
            }

            PushAFocus();
        }

        public void StartGrid()
        {   
            DGridColumn Column;

            // The value grid is configured and started before the attribute grid, so it already
            // has columns and a browse source when the attribute grid's first paint calls
            // ShowValues.
            Column = new DGridColumn(DGridColumnType.TextBox, ValueGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME"; Column.IsSortColumn = true;
            Column.Width = 300;
            ValueGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, ValueGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID"; Column.IsPrimaryKey = true;
            Column.Hidden = true; Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            ValueGrid.Columns.Add(Column);

            ValueGrid.BrowseData = new SQLBrowse(ValueGrid, ConnectionString.Database, "ONEX.ATTRIBUTEDOMAIN");
            ValueGrid.Start();


            Column = new DGridColumn(DGridColumnType.TextBox, AttributeGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME"; Column.IsSortColumn = true;
            Column.Width = 300;
            AttributeGrid.Columns.Add(Column);

            Column = new DGridColumn(DGridColumnType.TextBox, AttributeGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID"; Column.IsPrimaryKey = true;
            Column.Hidden = true; Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            AttributeGrid.Columns.Add(Column);

            AttributeGrid.BrowseData = new SQLBrowse(AttributeGrid, ConnectionString.Database, "ONEX.ATTRIBUTE");
            // Every paint of the attribute grid re-filters the value grid to the current
            // attribute.
            AttributeGrid.AfterPaintAction = ShowValues; 
            AttributeGrid.Start();
        }

        public void ShowValues(DGrid Grid)
        {
            FieldValue FieldReturnValue;

            // With attribute ID 7 current the condition becomes ATTRIBUTE = 7. With no current row
            // it falls back to ATTRIBUTE = 0 rather than dropping the condition.
            FieldReturnValue = AttributeGrid.GetCurrentFieldValue("ID");
            
            if (FieldReturnValue.Present)
                ValueGrid.AddWhere("AF", "ATTRIBUTE = " + FieldReturnValue.Value.ToString()); 
            else
                ValueGrid.AddWhere("AF", "ATTRIBUTE = 0");
           
            // Reset follows the filter change so the value grid is reloaded under the new
            // condition.
            ValueGrid.Reset();
        }

        private void PushAFocus()
        {
            AttributeGrid.Focus();
        }

        private void PushDFocus()
        {
            ValueGrid.Focus();
        }
       
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
 
        private void N_A_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // No ID is set here, unlike the edit path. After the dialog, Done decides
                    // whether the grid moves to the ID left in AParams.
                    IOParams AParams = new IOParams();
                    NewEditAttribute NEAttributeWindow = new NewEditAttribute() { Params = AParams, Owner = this };
                    NEAttributeWindow.ShowDialog();
                    if (AParams.Done)
                        AttributeGrid.RepositionNew(AParams.ID.ToString());
                }

                catch (Exception excp)
                {
                    ExceptionMessage.ShowError(excp, Title);
                }              
            }

            PushAFocus();
        }

        private void E_A_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && AttributeGrid.HasRows())
            {
                try
                {
                    IOParams AParams = new IOParams();
                    // The only difference from the new path is that ID is preset from the current
                    // row. On Done the grid is refreshed in place rather than repositioned.
                    FieldValue FieldReturnValue = AttributeGrid.GetCurrentFieldValue("ID");

                    if (FieldReturnValue.Present)
                    {                    
                        AParams.ID = (int)FieldReturnValue.Value;

                        NewEditAttribute NEAttributeWindow = new NewEditAttribute() { Params = AParams, Owner = this };
                        NEAttributeWindow.ShowDialog();

                        if (AParams.Done)
                            AttributeGrid.RepositionRefresh();
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }

                catch (Exception excp)
                {
                    ExceptionMessage.ShowError(excp, Title);
                }
            }

            PushAFocus();
        }

        private void D_A_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && AttributeGrid.HasRows())
            {
                FieldValue FAID = AttributeGrid.GetCurrentFieldValue("ID");
                FieldValue FAName = AttributeGrid.GetCurrentFieldValue("NAME");

                // Both ID and NAME must be present and the user must answer Yes; otherwise nothing
                // is deleted and only focus is restored.
                if (FAID.Present && FAName.Present &&
                    AlertBox.MessageBoxEx((string)FAName.Value + "\nDelete this Attribute along with all its Values ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                {
                    ErrorReturnResult OperationResult = ErrorReturnResult.NoError;
                    int AttributeID = (int)FAID.Value;

                    // Starts as null so the finally block can always pass it to CloseConnection,
                    // even when GetConnection throws.
                    SqlConnection Connection = null;

                    try
                    {
                        Connection = ConnectionString.GetConnection();
                        // The ID goes in as a parameter to ONEX.DELETEATTRIBUTE, together with the
                        // current operator and session from Settings.
                        SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEATTRIBUTE @OPERATOR, @SESSION, @ID; ", Connection);
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ID", AttributeID);
                        Command.ExecuteNonQuery();
                    }

                    catch (Exception excp)
                    { OperationResult = ExceptionMessage.ShowError(excp, "Delete Attribute"); }

                    finally
                    { ConnectionString.CloseConnection(Connection); }

                    // OperationResult stays NoError unless the catch replaced it with ShowError's
                    // result, so the row leaves the grid only when the procedure ran without an
                    // exception.
                    if (OperationResult == ErrorReturnResult.NoError)
                        AttributeGrid.RepositionDelete();
                }
            }

            PushAFocus();
        }

        private void N_D_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    // The new value is tied to the current attribute through ParentID, and the
                    // attribute's name is passed in Name.
                    IOParams DVParams = new IOParams();
                    
                    FieldValue FAID = AttributeGrid.GetCurrentFieldValue("ID");
                    FieldValue FAName = AttributeGrid.GetCurrentFieldValue("NAME");

                    if (FAName.Present)
                    {
                        DVParams.ParentID = (int)FAID.Value;
                        DVParams.Name = (string)FAName.Value;

                        NewEditAttributeDomain NEADomainWindow = new NewEditAttributeDomain() { Params = DVParams, Owner = this };
                        NEADomainWindow.ShowDialog();

                        if (DVParams.Done)
                        {
                            // LastID records the new value so that a caller such as
                            // AttributeSelection can position on it after this window closes.
                            LastID = DVParams.ID;
                            ValueGrid.RepositionNew(DVParams.ID.ToString());
                        }
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }

                catch (Exception excp)
                {
                    ExceptionMessage.ShowError(excp, Title);
                }              
            }

            // Focus returns to the value grid afterwards, whether the dialog saved, was cancelled
            // or failed.
            PushDFocus();
        }

        private void E_D_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ValueGrid.HasRows())
            {
                try
                {
                    // Here ID is the value's own key, while Name is still the attribute's name
                    // taken from the left grid; ParentID is left unset.
                    IOParams DVParams = new IOParams();
                    
                    FieldValue FVID = ValueGrid.GetCurrentFieldValue("ID");
                    FieldValue FAName = AttributeGrid.GetCurrentFieldValue("NAME");

                    if (FVID.Present && FAName.Present)
                    {
                        DVParams.ID = (int)FVID.Value;
                        DVParams.Name = (string)FAName.Value;

                        NewEditAttributeDomain NEADomainWindow = new NewEditAttributeDomain() { Params = DVParams, Owner = this };
                        NEADomainWindow.ShowDialog();

                        if (DVParams.Done)
                            ValueGrid.RepositionRefresh();
                    }
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);
                }

                catch (Exception excp)
                {
                    ExceptionMessage.ShowError(excp, Title);
                }
            }

            PushDFocus();
        }

        private void D_D_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && ValueGrid.HasRows())
            {
                FieldValue FVID = ValueGrid.GetCurrentFieldValue("ID");
                FieldValue FVName = ValueGrid.GetCurrentFieldValue("NAME");

                // As with attributes, the value is deleted only when ID and NAME are present and
                // the user confirms with Yes.
                if (FVID.Present && FVName.Present &&
                    AlertBox.MessageBoxEx((string)FVName.Value + "\nDelete this Attribute Value ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                {
                    ErrorReturnResult OperationResult = ErrorReturnResult.NoError;
                    int AttributeValueID = (int)FVID.Value;

                    SqlConnection Connection = null;

                    try
                    {
                        Connection = ConnectionString.GetConnection();
                        // ONEX.DELETEATTRIBUTEDOMAIN receives the value's ID along with the same
                        // operator and session.
                        SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEATTRIBUTEDOMAIN @OPERATOR, @SESSION, @ID; ", Connection);
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@ID", AttributeValueID);
                        Command.ExecuteNonQuery();
                    }

                    catch (Exception excp)
                    { OperationResult = ExceptionMessage.ShowError(excp, "Delete Attribute Value"); }

                    finally
                    { ConnectionString.CloseConnection(Connection); }

                    // Same rule as for attribute deletion: the row is removed from the grid only
                    // when no exception was reported.
                    if (OperationResult == ErrorReturnResult.NoError)
                        ValueGrid.RepositionDelete();
                }
            }

            PushDFocus();
        }
    }
}
