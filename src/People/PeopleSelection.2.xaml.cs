/*
 * Lets the user pick one active person from a DGrid fed from ONEX.PEOPLE and returns the choice
 * through RetParams. Window_Loaded builds the columns, applies an account preset from RetParams,
 * sets the filter and positions on a preset person; after that the Account control can narrow the
 * list. Enter or the Select button copies the current row's ID, name, address, POS address and
 * control account into RetParams, clears Cancelled and closes. Escape, Cancel or the close button
 * just close. Other buttons open a person list for adding people and a ledger for the current
 * person.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Data;
using Dorleno.OtherReports;

namespace Dorleno.People
{
    /// <summary>
    /// Interaction logic for PeopleSelection.xaml
    /// </summary>
    public partial class PeopleSelection : Window
    {
        /// <summary>
        /// Set true only once loading succeeds, so Account_Changed ignores changes made while the
        /// window is being set up, including the Account values assigned in Window_Loaded.
        /// </summary>
        private bool Started = false;
        /// <summary>
        /// Supplied by the caller before the window is shown: Account and AccountName preset the
        /// filter, ID picks the starting row, and Select writes the chosen person back into it.
        /// </summary>
        public ReturnValue RetParams {set;get;}
        public PeopleSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = "Select " + GlobalStrings.Person;
            this.NewPeople.Content = "_New " + GlobalStrings.Person;
            try
            {
                // Columns and BrowseData must exist before SetFilter resets the grid, so StartGrid
                // comes first.
                StartGrid();
                // A preset account is applied and locked before SetFilter, so the first query
                // already filters by it and the user can't change it.
                if(RetParams.Account > 0)
                {
                    Account.ID = RetParams.Account;
                    Account.EntityName = RetParams.AccountName;
                    Account.IsEnabled = false;
                }
                SetFilter();
                // Starts on the caller's current person, passed as the ID's text.
                if(RetParams.ID > 0)
                    PeopleGrid.RepositionNew(RetParams.ID.ToString());
                // Set only once loading worked, so later account changes leave a failed grid alone.
                this.Started = true;
            }
            catch (Exception Ex)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Ex, this.Title);
            }
            // Focus goes to the grid whether loading succeeded or not.
            this.PushFocus();
        }

        /// <summary>
        /// Only active people are listed; with an account chosen the clause narrows to it, so
        /// Account.ID 12 gives "ACTIVE = 'Y' AND ACCOUNT = 12". The clause is given to the grid
        /// under the key "AC" before Reset is called.
        /// </summary>
        public void SetFilter()
        {
            string Where = "ACTIVE = 'Y'";
            if (Account.ID > 0)
            {
                Where += " AND ACCOUNT = " + Account.ID.ToString();
            }
            PeopleGrid.AddWhere("AC", Where);
            PeopleGrid.Reset();
        }

        private void Account_Changed(object sender, RoutedEventArgs e)
        {
            // Skipped until Window_Loaded has finished; after that each account change rebuilds
            // the filter and returns focus to the grid.
            if (this.Started)
            {
                SetFilter();
                this.PushFocus();
            }
        }

        /// <summary>
        /// Adds the grid's columns in the order below, hooks ProcessKey and binds the grid to
        /// ONEX.PEOPLE; Start is called last, after every column and BrowseData are in place.
        /// </summary>
        public void StartGrid()
        {
            DGridColumn Column;
            Column = new DGridColumn(DGridColumnType.TextBox, PeopleGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Name";
            Column.Footer = "";
            Column.FieldName = "NAME";
            Column.IsSortColumn = true;
            Column.FillGrid = true;
            PeopleGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.CheckBox, PeopleGrid);
            Column.Header = "P";
            Column.ToolTip = "Password is Set";
            Column.Footer = "";
            Column.FieldName = "OLPASSWORD";
            // The P box is ticked whenever OLPASSWORD holds any non-empty text.
            Column.GetBool = delegate(string value)
            {
                return (!string.IsNullOrEmpty(value));
            };
            Column.HorizontalContentAlignment = HorizontalAlignment.Center;
            PeopleGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, PeopleGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Mobile";
            Column.Footer = "";
            Column.FieldName = "MOBILE";
            // This column and Control Account take their values from the SQL function calls set in
            // Function, applied to the row's POSADDRESS and ACCOUNT.
            Column.Function = "ONEX.PEOPLEMOBILE (POSADDRESS)";
            PeopleGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, PeopleGrid);
            Column.DataType = DGridDataType.String;
            Column.Header = "Control Account";
            Column.Footer = "";
            Column.FieldName = "ANAME";
            Column.Function = "ONEX.GETACCOUNT (ACCOUNT)";
            PeopleGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, PeopleGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "POS";
            Column.Footer = "";
            Column.FieldName = "POSADDRESS";
            // The hidden POSADDRESS, ADDRESS and ACCOUNT columns hold values that Select copies
            // into RetParams.
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            PeopleGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, PeopleGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ADR";
            Column.Footer = "";
            Column.FieldName = "ADDRESS";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            PeopleGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, PeopleGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ACT";
            Column.Footer = "";
            Column.FieldName = "ACCOUNT";
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            PeopleGrid.Columns.Add(Column);
            Column = new DGridColumn(DGridColumnType.TextBox, PeopleGrid);
            Column.DataType = DGridDataType.Integer;
            Column.Header = "ID";
            Column.Footer = "";
            Column.FieldName = "ID";
            // ID is the hidden primary key column, the value Select and Ledger_Click read for the
            // current row.
            Column.IsPrimaryKey = true;
            Column.Hidden = true;
            Column.HorizontalContentAlignment = HorizontalAlignment.Right;
            PeopleGrid.Columns.Add(Column);
            PeopleGrid.ProcessKey = new DGridProcessKey(ProcessKey);
            PeopleGrid.BrowseData = new SQLBrowse(PeopleGrid, ConnectionString.Database, "ONEX.PEOPLE", null, null);
            PeopleGrid.Start();
        }

        /// <summary>
        /// Enter selects and Escape cancels, and both are reported as handled; every other key
        /// returns false.
        /// </summary>
        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Handled = false;
            switch (Key)
            {
                case Key.Enter:
                    {
                        this.Select();
                        Handled = true;
                        break;
                    }
                case Key.Escape:
                    {
                        Cancel();
                        Handled = true;
                        break;
                    }
            }
            return Handled;
        }

        private void Select()
        {
            // Needs a valid window and at least one row; otherwise nothing happens.
            if (this.IsValid() && PeopleGrid.HasRows())
            {
                try
                {
                    // Each field must be present or DataReadError is thrown. Fields read before
                    // the failing one are already written to RetParams, but Cancelled is not
                    // cleared and the window stays open.
                    FieldValue Value = PeopleGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        RetParams.ID = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Value = PeopleGrid.GetCurrentFieldValue("NAME");
                    if (Value.Present)
                    {
                        RetParams.Name = (string)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Value = PeopleGrid.GetCurrentFieldValue("ADDRESS");
                    if (Value.Present)
                    {
                        RetParams.Address = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Value = PeopleGrid.GetCurrentFieldValue("POSADDRESS");
                    if (Value.Present)
                    {
                        RetParams.POSAddress = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    Value = PeopleGrid.GetCurrentFieldValue("ACCOUNT");
                    if (Value.Present)
                    {
                        RetParams.ControlAccount = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    // Cancelled is cleared only after all five fields were read, right before
                    // closing.
                    RetParams.Cancelled = false;
                    this.Close();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
        }

        /// <summary>
        /// Closing without selecting leaves RetParams as it was, Cancelled included.
        /// </summary>
        private void Cancel()
        {
            this.Close();
        }

        public void PushFocus()
        {
            this.PeopleGrid.Focus();
        }

        private void Close_Click(object sender, MouseButtonEventArgs e)
        {
            Cancel();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        private void Select_Click(object sender, RoutedEventArgs e)
        {
            Select();
            this.PushFocus();
        }

        private void NewPeople_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                PeopleList Win = new PeopleList();
                Win.Owner = this;
                Win.ShowDialog();
                // A positive LastID from the person list is taken as a person to move to;
                // otherwise the grid is refreshed with RepositionRefresh.
                if(Win.LastID > 0)
                {
                    PeopleGrid.RepositionNew(Win.LastID.ToString());
                }
                else
                {
                    PeopleGrid.RepositionRefresh();
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
            this.PushFocus();
        }

        private void Ledger_Click(object sender, RoutedEventArgs e)
        {
            // The ledger opens for the person in the current row, as a modal child of this window;
            // with no rows or an unreadable ID it doesn't open.
            if (this.IsValid() && PeopleGrid.HasRows())
            {
                try
                {
                    int People = 0;
                    FieldValue Value = PeopleGrid.GetCurrentFieldValue("ID");
                    if (Value.Present)
                    {
                        People = (int)Value.Value;
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                    CVLedger Win = new CVLedger();
                    Win.People = People;
                    Win.Owner = this;
                    Win.ShowDialog();
                }
                catch (Exception Ex)
                {
                    ExceptionMessage.ShowError(Ex, this.Title);
                }
            }
            this.PushFocus();
        }


    }
}
