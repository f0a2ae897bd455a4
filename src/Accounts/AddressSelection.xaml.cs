/*
 * Shows the addresses of one account in a grid and lets the user pick one with the Select button
 * or Return, or leave with the Cancel button or Escape. The caller fills RetParams before the
 * window loads. Window_Loaded reads it to set the title and account text, builds the grid in
 * StartGrid, and moves to the current address when its ID is above zero. Select copies the chosen
 * row's ID and NAME back into RetParams and clears Cancelled before closing. Cancel closes without
 * touching RetParams.
 */
using Microsoft.Data.SqlClient;
using Dorleno;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;

namespace Dorleno.Accounts
{
    public partial class AddressSelection : Window
    {
        /// <summary>
        /// Shared with the caller in both directions: AddressType, AccountName, Account and ID are
        /// read on load, while ID, Name and Cancelled are written by Select.
        /// </summary>
        public ReturnValue RetParams = new ReturnValue();

        public AddressSelection()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)

        {
            // Any AddressType other than BillTo gives the Shipping title.
            Title = "Select " + (RetParams.AddressType == AddressType.BillTo ? "Billing" : "Shipping") + " Address";

            Account.Text = RetParams.AccountName;

            try
            {
                StartGrid();

                // An ID of zero or less means no current address, so the grid keeps its starting
                // position.
                if (RetParams.ID > 0)
                {
#pragma warning disable CS8604 // Possible null reference argument.
                    AddressGrid.RepositionNew(RetParams.ID.ToString());
#pragma warning restore CS8604 // Possible null reference argument.
                }
            }
            catch (Exception ex)
            {
                // On failure the error is shown and the window stays open, and focus still goes to
                // the grid below.
                this.Invalidate();
                ExceptionMessage.ShowError(ex, Title);
            }

            PushFocus();
        }

        public void StartGrid()
        {
            // Only NAME is visible and sortable; the hidden ID column serves as the primary key
            // that Select and RepositionNew rely on.
            DGridColumn NameColumn = new DGridColumn(DGridColumnType.TextBox, AddressGrid);
            NameColumn.DataType = DGridDataType.String;
            NameColumn.Header = "Name";
            NameColumn.Footer = "";
            NameColumn.FieldName = "NAME";
            NameColumn.IsSortColumn = true;
            NameColumn.Width = 300;
            AddressGrid.Columns.Add(NameColumn);

            DGridColumn IDColumn = new DGridColumn(DGridColumnType.TextBox, AddressGrid);
            IDColumn.DataType = DGridDataType.Integer;
            IDColumn.Header = "ID";
            IDColumn.Footer = "";
            IDColumn.FieldName = "ID";
            IDColumn.IsPrimaryKey = true;
            IDColumn.Hidden = true;
            IDColumn.HorizontalContentAlignment = HorizontalAlignment.Right;
            AddressGrid.Columns.Add(IDColumn);

            var KeyFields = new Dictionary<string, string>();
            // For account 42 this gives the filter text "ACCOUNT = 42", so only that account's
            // rows are browsed.
            KeyFields.Add("Account", "ACCOUNT = " + RetParams.Account.ToString());

            AddressGrid.ProcessKey = ProcessKey;
            // Billing reads ONEX.POSADDRESS and every other type reads ONEX.ADDRESS.
            AddressGrid.BrowseData = new SQLBrowse(AddressGrid, ConnectionString.Database, "ONEX." + (RetParams.AddressType == AddressType.BillTo ? "POSADDRESS" : "ADDRESS"), null, KeyFields);

            // Columns, key handler and data source are all set before Start is called.
            AddressGrid.Start();
        }

        public bool ProcessKey(DGrid Grid, Key Key)
        {
            bool Processed = false;

            switch (Key)
            {
                case Key.Return:
                    Select();
                    Processed = true;
                    break;
                case Key.Escape:
                    Cancel();
                    Processed = true;
                    break;
            }

            // Any key other than Return or Escape returns false.
            return Processed;
        }

        private void Select()
        {
            if (this.IsValid())
            {
                // With no rows there is nothing to pick, so the window simply stays open.
                if (AddressGrid.HasRows())
                {
                    try
                    {
#pragma warning disable CS8629 // Nullable value type may be null.
                        FieldValue fv = AddressGrid.GetCurrentFieldValue("ID");

                        // If either field is missing, the error is shown below and the window
                        // stays open.
                        if (fv.Present)
                            RetParams.ID = (int)fv.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);

                        fv = AddressGrid.GetCurrentFieldValue("NAME");

                        if (fv.Present)
                            RetParams.Name = (string)fv.Value;
                        else
                            throw new DorlenoException(ErrorStrings.DataReadError);
#pragma warning restore CS8629 // Nullable value type may be null.


                        RetParams.Cancelled = false;
                        Close();
                    }
                    catch (Exception ex)
                    {
                        this.Invalidate();
                        ExceptionMessage.ShowError(ex, Title);
                    }
                }
            }
        }

        private void Cancel()
        {
            Close();
        }

        public void PushFocus()
        {
            // Give the grid the focus
            AddressGrid.Focus();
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
            // Returns focus to the grid for the case where Select leaves the window open.
            Select();
            PushFocus();
        }
    }
}
