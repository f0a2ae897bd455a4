/*
 * Lists the machines of the current location in a grid and opens dialogs to create or edit a
 * machine and to manage reasons. The grid reads ONEX.MACHINE through SQLBrowse, filtered by
 * Settings.Location, with a hidden ID column that New and Edit use to find rows. New and Edit
 * share the NewEditMachine dialog, passing an IOParams and repositioning the grid only when the
 * dialog reports Done.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dorleno.Miscellaneous
{
    public partial class Machines : Window
    {
        // ** Properties

        public Int32 LastID;

        // ** Constructor

        public Machines()
        {
            this.InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        // ** Window/Form Events

        private void Window_Loaded(Object sender, RoutedEventArgs e)
        {
            try
            {
                this.StartGrid();
            }
            catch (Exception Except)
            {
                this.Invalidate();
                ExceptionMessage.ShowError(Except, this.Title);
            }
            // Focus goes to the grid even when StartGrid failed.
            this.PushFocus();
        }

        // ** Grid Stuff

        public void StartGrid()
        {
            // Name
            DGridColumn Col = new(DGridColumnType.TextBox, MachineGrid);
            Col.DataType = DGridDataType.String;
            Col.Header = "Name";
            Col.Footer = "";
            Col.FieldName = "NAME";
            Col.IsSortColumn = true;
            Col.Width = 360;
            MachineGrid.Columns.Add(Col);

            // Active
            Col = new(DGridColumnType.CheckBox, MachineGrid);
            Col.Header = "A";
            Col.ToolTip = "Available";
            Col.Footer = "";
            Col.FieldName = "ACTIVE";
            // ACTIVE holds text: only Y shows as checked, and any other value, empty included,
            // shows as unchecked.
            Col.GetBool = delegate(string Text) {
                if (Text == "Y")
                    return true;
                else
                    return false;
            };
            Col.HorizontalContentAlignment = HorizontalAlignment.Center;
            MachineGrid.Columns.Add(Col);

            // ID
            Col = new(DGridColumnType.TextBox, MachineGrid);
            Col.DataType = DGridDataType.Integer;
            Col.Header = "ID";
            Col.Footer = "";
            Col.FieldName = "ID";
            // This hidden primary key lets Edit_Click read the Id of the current row and New_Click
            // move to a newly created one.
            Col.IsPrimaryKey = true;
            Col.Hidden = true;
            Col.HorizontalContentAlignment = HorizontalAlignment.Right;
            MachineGrid.Columns.Add(Col);

            // Grid Basics
            MachineGrid.BrowseData = new SQLBrowse(MachineGrid, ConnectionString.Database, "ONEX.MACHINE", null, null);
            MachineGrid.Start();
            // The location filter is applied right after Start, so only machines of
            // Settings.Location are listed.
            this.SetFilter();
        }

        public void SetFilter()
        {
            // Registers a WHERE condition under the name FILTER that compares LOCATION with the
            // current location number, and Reset then reloads the grid with it.
            String SQLString = "LOCATION = " + Settings.Location.ToString();
            MachineGrid.AddWhere("FILTER", SQLString);
            MachineGrid.Reset();
            this.PushFocus();
        }

        private void PushFocus() => MachineGrid.Focus();

        // ** Add/Edit/Delete

        private void New_Click(Object sender, RoutedEventArgs e)
        {
            if (this.IsValid() == true)
            {
                try
                {
                    IOParams Params = new IOParams();
                    NewEditMachine EditRecord = new NewEditMachine();
                    EditRecord.Params = Params;
                    EditRecord.Owner = this;
                    EditRecord.ShowDialog();
                    // After a successful save, the new Id is kept in the public LastID and the
                    // grid moves to that row by its key text. If the dialog is cancelled, nothing
                    // changes.
                    if (Params.Done == true)
                    {
                        LastID = Params.ID;
                        MachineGrid.RepositionNew(Params.ID.ToString());
                    }
                }
                catch (Exception Except)
                {
                    ExceptionMessage.ShowError(Except, this.Title);
                }
            }
            this.PushFocus();
        }

        private void Edit_Click(Object sender, RoutedEventArgs e)
        {
            if (this.IsValid() == true && MachineGrid.HasRows())
            {
                try
                {
                    IOParams Params = new IOParams();
                    FieldValue ThisItem = MachineGrid.GetCurrentFieldValue("ID");
                    // A missing ID value raises DataReadError, which the catch below shows like
                    // any other error instead of opening the dialog.
                    if (ThisItem.Present == true)
                    {
                        Params.ID = (Int32)ThisItem.Value;
                        NewEditMachine EditRecord = new NewEditMachine();
                        EditRecord.Params = Params;
                        EditRecord.Owner = this;
                        EditRecord.ShowDialog();
                        if (Params.Done == true)
                        {
                            // After a saved edit, the grid is refreshed so the changed values
                            // show.
                            MachineGrid.RepositionRefresh();
                        }
                    }
                    else
                    {
                        throw new DorlenoException(ErrorStrings.DataReadError);
                    }
                }
                catch (Exception Except)
                {
                    ExceptionMessage.ShowError(Except, this.Title);
                }
            }
            this.PushFocus();
        }

        private void Window_Close(Object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Close_Click(Object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Reason_Click(Object sender, RoutedEventArgs e)
        {

            try
            {
                // MUReasonList opens as a modal child of this window, and focus returns to the
                // grid afterwards, even after an error.
                MUReasonList Reasons = new MUReasonList();
                Reasons.Owner = this;
                Reasons.ShowDialog();
            }
            catch (Exception Except)
            {
                ExceptionMessage.ShowError(Except, this.Title);
            }
            this.PushFocus();
        }
    }
}
