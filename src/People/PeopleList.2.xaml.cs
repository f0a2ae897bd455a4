/*
 * A window that lists ONEX.PEOPLE rows in a grid, optionally filtered by control account, and acts
 * on the selected row through child dialogs. StartGrid defines the columns once on load. Hidden
 * columns carry the IDs, address keys and country that the button handlers read back by field name
 * with GetCurrentFieldValue. Each handler builds an IOParams from the current row, opens a modal
 * dialog, then repositions or refreshes the grid. Delete runs ONEX.DELETEPEOPLE directly, and
 * every handler returns focus to the grid.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Dorleno.Accounts;
using Microsoft.Data.SqlClient;

namespace Dorleno.People
{
    public partial class PeopleList : Window
    {
        /// <summary>
        /// Stays false until StartGrid succeeds, so Account_Changed cannot add filters to a grid
        /// that has no columns or data source yet.
        /// </summary>
        bool Started;
        /// <summary>
        /// Public. Holds the ID of the most recently created person; it stays 0 until New_Click
        /// saves one.
        /// </summary>
        public int LastID;

        public PeopleList()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        /// <summary>
        /// Started is set only when StartGrid succeeds. A failed grid setup therefore leaves
        /// account changes ignored.
        /// </summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                StartGrid();
                this.Started = true;
            }
            catch (Exception ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(ex, this.Title);
            }
            this.PushFocus();
        }

        void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public void PushFocus()
        {
            this.PeopleGrid.Focus();
        }

        /// <summary>
        /// Adds the columns in display order, then attaches the data source and starts the grid.
        /// The handlers below read columns by these FieldName strings, so a renamed FieldName needs
        /// matching changes there. Function columns pair a SQL expression with the FieldName alias.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn column = new DGridColumn(DGridColumnType.TextBox, this.PeopleGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Name";
            column.Footer = "";
            column.FieldName = "NAME";
            // Name is the sort column and the column set to fill the grid.
            column.IsSortColumn = true;
            column.FillGrid = true;
            this.PeopleGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, this.PeopleGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Mobile";
            column.Footer = "";
            column.FieldName = "MOBILE";
            column.Function = "ONEX.PEOPLEMOBILE (POSADDRESS)";
            this.PeopleGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, this.PeopleGrid);
            column.DataType = DGridDataType.String;
            column.Header = "Control Account";
            column.Footer = "";
            column.FieldName = "ANAME";
            column.Function = "ONEX.GETACCOUNT (ACCOUNT)";
            this.PeopleGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, this.PeopleGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "POS";
            column.Footer = "";
            column.FieldName = "POSADDRESS";
            // POSADDRESS, ADDRESS, COUNTRY and ID are hidden. They exist so that POS_Click,
            // Ship_Click and the other handlers can read them from the current row.
            column.Hidden = true;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.PeopleGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, this.PeopleGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "ADR";
            column.Footer = "";
            column.FieldName = "ADDRESS";
            column.Hidden = true;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.PeopleGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, this.PeopleGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "CTY";
            column.Footer = "";
            column.FieldName = "COUNTRY";
            column.Hidden = true;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.PeopleGrid.Columns.Add(column);

            column = new DGridColumn(DGridColumnType.TextBox, this.PeopleGrid);
            column.DataType = DGridDataType.Integer;
            column.Header = "ID";
            column.Footer = "";
            column.FieldName = "ID";
            // ID is the key column. RepositionNew is later given a new ID as a string to find the
            // added row.
            column.IsPrimaryKey = true;
            column.Hidden = true;
            column.HorizontalContentAlignment = HorizontalAlignment.Right;
            this.PeopleGrid.Columns.Add(column);

            // The data source must be assigned before Start.
            this.PeopleGrid.BrowseData = new SQLBrowse(this.PeopleGrid, ConnectionString.Database, "ONEX.PEOPLE", null, null);

            this.PeopleGrid.Start();   
        }

        /// <summary>
        /// Keeps one filter under the key "AC". For account 12 it adds "ACCOUNT = 12"; with no
        /// account it removes the filter. Reset then reloads the grid. The clause is built from an
        /// integer ID, not from typed text.
        /// </summary>
        public void SetFilter()
        {
            if (this.Account.ID > 0)
            {
                string sqlWhere = "ACCOUNT = " + this.Account.ID.ToString();
                this.PeopleGrid.AddWhere("AC", sqlWhere);
            }
            else
                this.PeopleGrid.RemoveWhere("AC", true);

            this.PeopleGrid.Reset();
        }

        void Account_Changed(object sender, RoutedEventArgs e)
        {
            if (this.Started)
            {
                this.SetFilter();
                this.PushFocus();
            }
        }
        
        /// <summary>
        /// The current account filter becomes the new person's default account. Params.ID stays 0,
        /// so NewEditPeople opens in new mode.
        /// </summary>
        void New_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid())
            {
                try
                {
                    IOParams prms = new IOParams();
                    prms.Account = this.Account.ID;

                    NewEditPeople c = new NewEditPeople();
                    c.Params = prms;
                    c.Owner = this;
                    c.ShowDialog();
                    // c.Params is the same object as prms. NewEditPeople.Save_Click has already
                    // put the new row's ID in prms.ID when Done is true.
                    if (c.Params.Done)
                    {
                        this.LastID = prms.ID;
                        this.PeopleGrid.RepositionNew(prms.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            this.PushFocus();
        }

        /// <summary>
        /// Edits the current row by its hidden ID. The grid refreshes only when the dialog reports
        /// a save.
        /// </summary>
        void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && this.PeopleGrid.HasRows())
            {
                try
                {
                    IOParams prms = new IOParams();

                    FieldValue c = this.PeopleGrid.GetCurrentFieldValue("ID");
                    if (c.Present)
                        prms.ID = (int)c.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    NewEditPeople c2 = new NewEditPeople();
                    c2.Params = prms;
                    c2.Owner = this;
                    c2.ShowDialog();
                    if (c2.Params.Done)
                        this.PeopleGrid.RepositionRefresh();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            this.PushFocus();
        }

        /// <summary>
        /// Opens the shipping dialog for the current person. The row's ADDRESS goes into prms.ID,
        /// and the person's ID, name and country go into People, Name and Country. Any of the four
        /// missing throws DataReadError. The grid refreshes after the dialog closes whatever
        /// happened inside it.
        /// </summary>
        void Ship_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && this.PeopleGrid.HasRows())
            {
                try
                {
                    IOParams prms = new IOParams();

                    FieldValue c = this.PeopleGrid.GetCurrentFieldValue("ADDRESS");
                    if (c.Present)
                        prms.ID = (int)c.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    c = this.PeopleGrid.GetCurrentFieldValue("ID");
                    if (c.Present)
                        prms.People = (int)c.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    c = this.PeopleGrid.GetCurrentFieldValue("NAME");
                    if (c.Present)
                        prms.Name = (string)c.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    c = this.PeopleGrid.GetCurrentFieldValue("COUNTRY");
                    if (c.Present)
                        prms.Country = (int)c.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    NewEditShipMethod c2 = new NewEditShipMethod();
                    c2.Params = prms;
                    c2.Owner = this;
                    c2.ShowDialog();
                    this.PeopleGrid.RepositionRefresh();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            this.PushFocus();
        }

        /// <summary>
        /// Same pattern as Ship_Click, but POSADDRESS goes into prms.ID and NewEditPOS is opened.
        /// The grid again refreshes unconditionally.
        /// </summary>
        void POS_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && this.PeopleGrid.HasRows())
            {
                try
                {
                    IOParams prms = new IOParams();

                    FieldValue c = this.PeopleGrid.GetCurrentFieldValue("POSADDRESS");
                    if (c.Present)
                        prms.ID = (int)c.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    c = this.PeopleGrid.GetCurrentFieldValue("ID");
                    if (c.Present)
                        prms.People = (int)c.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    c = this.PeopleGrid.GetCurrentFieldValue("NAME");
                    if (c.Present)
                        prms.Name = (string)c.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    c = this.PeopleGrid.GetCurrentFieldValue("COUNTRY");
                    if (c.Present)
                        prms.Country = (int)c.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    NewEditPOS c2 = new NewEditPOS();
                    c2.Params = prms;
                    c2.Owner = this;
                    c2.ShowDialog();
                    this.PeopleGrid.RepositionRefresh();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            this.PushFocus();
        }

        /// <summary>
        /// Deletes the current row after a Yes/No prompt showing its name. If ID or NAME can't be
        /// read, the handler does nothing and shows no message.
        /// </summary>
        void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && this.PeopleGrid.HasRows())
            {
                FieldValue f1 = this.PeopleGrid.GetCurrentFieldValue("ID");
                FieldValue f2 = this.PeopleGrid.GetCurrentFieldValue("NAME");
                if (f1.Present && f2.Present &&
                    AlertBox.MessageBoxEx((string)f2.Value + "\nAre you sure you want to delete this Customer or Vendor ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    ErrorReturnResult errorReturn = ErrorReturnResult.NoError;
                    int iPeople = (int)f1.Value;

                    SqlConnection Connection = null;
                    try
                    {
                        Connection = ConnectionString.GetConnection();

                        SqlCommand Command = new SqlCommand("EXEC ONEX.DELETEPEOPLE @OPERATOR, @SESSION, @PEOPLE; ", Connection);
                        // A timeout of 0 makes SqlCommand wait with no time limit for the
                        // procedure.
                        Command.CommandTimeout = 0;
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@PEOPLE", iPeople);
                        Command.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        // ShowError's return value decides below whether the grid drops the row.
                        // Any other value than NoError keeps the row shown.
                        errorReturn = ExceptionMessage.ShowError(ex, "Delete Customer ( Cash )");
                    }
                    finally
                    {
                        ConnectionString.CloseConnection(Connection);
                    }
                    // errorReturn starts as NoError, so a successful ExecuteNonQuery removes the
                    // row from the grid.
                    if (errorReturn == ErrorReturnResult.NoError)
                        this.PeopleGrid.RepositionDelete();
                }
            }
            this.PushFocus();
        }

        /// <summary>
        /// Opens the attachments dialog for the current person, passing its ID and name and the
        /// type "S". Missing ID or NAME throws DataReadError, which the catch shows.
        /// </summary>
        void Attach_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() && this.PeopleGrid.HasRows())
            {
                try
                {
                    int eId = 0;
                    string eN = "";

                    FieldValue c = this.PeopleGrid.GetCurrentFieldValue("ID");
                    if (c.Present)
                        eId = (int)c.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    c = this.PeopleGrid.GetCurrentFieldValue("NAME");
                    if (c.Present)
                        eN = (string)c.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    Dorleno.Communication.Attachments c2 = new Dorleno.Communication.Attachments();
                    c2.EId = eId;
                    c2.Type = "S";
                    c2.EntityName = eN;
                    c2.Owner = this;
                    c2.ShowDialog();
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            // Focus returns to the grid whether or not the dialog opened.
            this.PushFocus();
        }
    }
}
