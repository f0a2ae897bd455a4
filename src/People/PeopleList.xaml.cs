/*
 * Lists customers and vendors from ONEX.PEOPLE in a DGrid, optionally limited to one control
 * account chosen in the Account box. Each button reads fields of the current row, several of them
 * from hidden columns, and packs them into IOParams. It then opens a modal dialog: NewEditPeople
 * for new and edit, NewEditShipMethod and NewEditPOS for the two addresses, and Attachments for
 * files. Delete runs ONEX.DELETEPEOPLE directly. After a dialog the grid is repositioned or
 * refreshed, and every handler ends by putting focus back on the grid.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using Dorleno.Communication;
using Dorleno.Accounts;

namespace Dorleno.People
{
    /// <summary>
    /// Interaction Window People list
    /// </summary>
    public partial class PeopleList : Window
    {
        #region Fields

        /// <summary>
        /// ID of the last entry created through New_Click; it stays 0 until one is saved in this
        /// window.
        /// </summary>
        public int LastID = 0;
        /// <summary>
        /// Guards Account_Changed so the filter is not applied before StartGrid has built the
        /// columns and started the grid.
        /// </summary>
        private bool Started = false;

        #endregion Fields
        #region Constructors

        public PeopleList()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        #endregion Constructors
        #region Window Events

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A failure while building the grid is shown and marks the window invalid. Every
            // button handler checks validity first, so none of them runs against a grid that never
            // started.
            try
            {
                StartGrid();
                Started = true;
            }
            catch (Exception ex)
            {
                WinExtension.Invalidate(this);
                ExceptionMessage.ShowError(ex, this.Title);
            }
            PushFocus();
        }

        #endregion Window Events
        #region Controls Event Handlers

        private void Window_Close(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Every handler ends here, so focus returns to the grid even after a failed or cancelled
        /// action.
        /// </summary>
        public void PushFocus()
        {
            PeopleGrid.Focus();
        }

        /// <summary>
        /// Columns are added first, then the browse source is set, then Start runs. NAME is the
        /// sort column and stretches to fill the width. MOBILE and ANAME are filled from the ONEX
        /// functions set as Function, which take the row's POSADDRESS and ACCOUNT. The hidden
        /// columns carry values the buttons read: POSADDRESS, ADDRESS and COUNTRY for the address
        /// dialogs, and ID as primary key for edit, delete, attach and repositioning.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn col = new DGridColumn(DGridColumnType.TextBox, PeopleGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Name";
            col.Footer = "";
            col.FieldName = "NAME";
            col.IsSortColumn = true;
            col.FillGrid = true;
            PeopleGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PeopleGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Mobile";
            col.Footer = "";
            col.FieldName = "MOBILE";
            col.Function = "ONEX.PEOPLEMOBILE (POSADDRESS)";
            PeopleGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PeopleGrid);
            col.DataType = DGridDataType.String;
            col.Header = "Control Account";
            col.Footer = "";
            col.FieldName = "ANAME";
            col.Function = "ONEX.GETACCOUNT (ACCOUNT)";
            PeopleGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PeopleGrid);
            col.DataType = DGridDataType.Integer;
            col.Header = "POS";
            col.Footer = "";
            col.FieldName = "POSADDRESS";
            col.Hidden = true;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            PeopleGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PeopleGrid);
            col.DataType = DGridDataType.Integer;
            col.Header = "ADR";
            col.Footer = "";
            col.FieldName = "ADDRESS";
            col.Hidden = true;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            PeopleGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PeopleGrid);
            col.DataType = DGridDataType.Integer;
            col.Header = "CTY";
            col.Footer = "";
            col.FieldName = "COUNTRY";
            col.Hidden = true;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            PeopleGrid.Columns.Add(col);

            col = new DGridColumn(DGridColumnType.TextBox, PeopleGrid);
            col.DataType = DGridDataType.Integer;
            col.Header = "ID";
            col.Footer = "";
            col.FieldName = "ID";
            col.IsPrimaryKey = true;
            col.Hidden = true;
            col.HorizontalContentAlignment = HorizontalAlignment.Right;
            PeopleGrid.Columns.Add(col);
            PeopleGrid.BrowseData = new SQLBrowse(PeopleGrid, ConnectionString.Database, "ONEX.PEOPLE", null, null);
            PeopleGrid.Start();
        }

        /// <summary>
        /// Keeps a single where clause under the key 'AC'. Account.ID 7 adds 'ACCOUNT = 7', while 0
        /// removes the clause so all rows show. Reset then reloads the grid with the new condition.
        /// </summary>
        public void SetFilter()
        {
            if (Account.ID > 0)
            {
                string expr = "ACCOUNT = " + Account.ID.ToString();
                PeopleGrid.AddWhere("AC", expr);
            }
            else
            {
                PeopleGrid.RemoveWhere("AC", true);
            }
            PeopleGrid.Reset();
        }

        private void Account_Changed(object sender, RoutedEventArgs e)
        {
            if (Started)
            {
                SetFilter();
                PushFocus();
            }
        }

        /// <summary>
        /// The current filter account is passed on, so NewEditPeople preselects it for the new
        /// entry. On save the dialog writes the new ID into par.
        /// </summary>
        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                try
                {
                    IOParams par = new IOParams();
                    par.Account = Account.ID;
                    var f = new NewEditPeople() { Params = par, Owner = this };
                    f.ShowDialog();
                    if (f.Params.Done)
                    {
                        LastID = par.ID;
                        // RepositionNew takes the key as a string, matching the ID primary key
                        // column, and moves the grid to the row just created.
                        PeopleGrid.RepositionNew(par.ID.ToString());
                    }
                }
                catch (Exception ex)
                {
                    ExceptionMessage.ShowError(ex, this.Title);
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Opens NewEditPeople for the current row's ID. An empty grid does nothing, and a missing
        /// ID is reported as a read error. The grid is refreshed in place only when the dialog
        /// reports Done.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (PeopleGrid.HasRows())
                {
                    try
                    {
                        IOParams par = new IOParams();
                        var f = PeopleGrid.GetCurrentFieldValue("ID");
                        if (f.Present)
                        {
                            par.ID = (int)(f.Value);
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        var frm = new NewEditPeople() { Params = par, Owner = this };
                        frm.ShowDialog();
                        if (frm.Params.Done)
                        {
                            PeopleGrid.RepositionRefresh();
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Opens the shipping address dialog for the current row, passing ADDRESS as the ID to edit
        /// along with the person's ID, name and country. If any of the four fields is missing, a
        /// read error is reported before the dialog opens. The grid is refreshed whatever the
        /// dialog did, because its result is not checked.
        /// </summary>
        private void Ship_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (PeopleGrid.HasRows())
                {
                    try
                    {
                        IOParams par = new IOParams();
                        var f = PeopleGrid.GetCurrentFieldValue("ADDRESS");
                        if (f.Present)
                        {
                            par.ID = (int)(f.Value);
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        f = PeopleGrid.GetCurrentFieldValue("ID");
                        if (f.Present)
                        {
                            par.People = (int)(f.Value);
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        f = PeopleGrid.GetCurrentFieldValue("NAME");
                        if (f.Present)
                        {
                            par.Name = (string)(f.Value);
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        f = PeopleGrid.GetCurrentFieldValue("COUNTRY");
                        if (f.Present)
                        {
                            par.Country = (int)(f.Value);
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        var frm = new NewEditShipMethod() { Params = par, Owner = this };
                        frm.ShowDialog();
                        PeopleGrid.RepositionRefresh();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Same flow as Ship_Click, but POSADDRESS is the ID passed to NewEditPOS. The refresh
        /// afterwards also updates the Mobile column, whose function reads POSADDRESS.
        /// </summary>
        private void POS_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (PeopleGrid.HasRows())
                {
                    try
                    {
                        IOParams par = new IOParams();
                        var f = PeopleGrid.GetCurrentFieldValue("POSADDRESS");
                        if (f.Present)
                        {
                            par.ID = (int)(f.Value);
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        f = PeopleGrid.GetCurrentFieldValue("ID");
                        if (f.Present)
                        {
                            par.People = (int)(f.Value);
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        f = PeopleGrid.GetCurrentFieldValue("NAME");
                        if (f.Present)
                        {
                            par.Name = (string)(f.Value);
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        f = PeopleGrid.GetCurrentFieldValue("COUNTRY");
                        if (f.Present)
                        {
                            par.Country = (int)(f.Value);
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        var frm = new NewEditPOS() { Params = par, Owner = this };
                        frm.ShowDialog();
                        PeopleGrid.RepositionRefresh();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Deletes the current row after a confirmation that shows its name. If the ID or the name
        /// cannot be read, nothing happens and no message is shown.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (PeopleGrid.HasRows())
                {
                    var IdField = PeopleGrid.GetCurrentFieldValue("ID");
                    var Name = PeopleGrid.GetCurrentFieldValue("NAME");
                    if (IdField.Present && Name.Present)
                    {
                        if (AlertBox.MessageBoxEx((string)Name.Value + "\nAre you sure you want to delete this Customer or Vendor ?", this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question, false) == MessageBoxResult.Yes)
                        {
                            ErrorReturnResult RetVal = ErrorReturnResult.NoError;
                            int people = (int)(IdField.Value);
                            SqlConnection cn = null;
                            try
                            {
                                cn = ConnectionString.GetConnection();
                                // A CommandTimeout of 0 lets the procedure run with no time limit.
                                SqlCommand cmd = new SqlCommand
                                (
                                    "EXEC ONEX.DELETEPEOPLE @OPERATOR, @SESSION, @PEOPLE; ", cn
                                ) { CommandTimeout = 0 };
                                cmd.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                                cmd.Parameters.AddWithValue("@SESSION", Settings.Session);
                                cmd.Parameters.AddWithValue("@PEOPLE", people);
                                cmd.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                // RetVal starts as NoError and is replaced by the value ShowError
                                // returns. The grid drops the row below only while RetVal still
                                // equals NoError.
                                RetVal = ExceptionMessage.ShowError(ex, "Delete Customer ( Cash )");
                            }
                            finally
                            {
                                ConnectionString.CloseConnection(cn);
                            }
                            if (RetVal == ErrorReturnResult.NoError)
                            {
                                PeopleGrid.RepositionDelete();
                            }
                        }
                    }
                }
            }
            PushFocus();
        }

        /// <summary>
        /// Opens the attachment dialog for the current row with its ID, its name and the type 'S'.
        /// If either field is missing, a read error is reported and the dialog does not open.
        /// </summary>
        private void Attach_Click(object sender, RoutedEventArgs e)
        {
            if (WinExtension.IsValid(this))
            {
                if (PeopleGrid.HasRows())
                {
                    try
                    {
                        int id = 0;
                        string name = "";
                        var f = PeopleGrid.GetCurrentFieldValue("ID");
                        if (f.Present)
                        {
                            id = (int)(f.Value);
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        f = PeopleGrid.GetCurrentFieldValue("NAME");
                        if (f.Present)
                        {
                            name = (string)(f.Value);
                        }
                        else
                        {
                            throw new DorlenoException(ErrorStrings.DataReadError);
                        }
                        new Attachments() { EId = id, Type = "S", EntityName = name, Owner = this }.ShowDialog();
                    }
                    catch (Exception ex)
                    {
                        ExceptionMessage.ShowError(ex, this.Title);
                    }
                }
            }
            PushFocus();
        }

        #endregion Controls Event Handlers
    }
}
