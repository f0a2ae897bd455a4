/*
 * Handles editing and the action buttons of the production planning window. Keystrokes in the
 * machine and raw material grids go to MachineProcessKey and RMProcessKey, which ask the grid for
 * a number editor only on the Minutes or Quantity column. The grid then hands the entered value to
 * MachineProcessData or RMProcessData, which write it into the row object and set IsChanged.
 * IsChanged decides whether Approve may proceed, and Save sends both lists to the database in one
 * stored procedure call. All editing stops once ReadDataAsync has marked the order ended or
 * approved.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Dorleno.Miscellaneous
{
    public partial class Planning : Window
    {
        /// <summary>
        /// Key handler for the machine grid that returns true when the key was handled here; while
        /// the order is ended or approved it returns false at once, so no editor is opened.
        /// </summary>
        public  bool    MachineProcessKey(DGrid grid, Key key)
        {
            bool            Processed = false;
            DGridColumn	    Column;
            Machine         Entity;

            if (IsEnded || IsApproved)
                return Processed;

            Column = grid.ActiveColumns[grid.CurrentColumn];
            Entity = (Machine)grid.GetCurrentDataObject();

            try
            {
                bool IsEditing = DGrid.IsEditKey( key);
                // Keys pressed while either Alt key is held are not treated as edit keys, so Alt
                // combinations open no editor, though Enter still reaches the block below.
                if (
                    Keyboard.IsKeyDown(Key.LeftAlt) ||
                    Keyboard.IsKeyDown(Key.RightAlt)
                    )
                    IsEditing = false;

                if (
                    IsEditing == true ||
                    key == Key.Enter
                    )
                {
                    // Only the Minutes column has an editor; any other column leaves Processed
                    // false unless the key is Enter.
                    switch (Column.FieldName)
                    {
                        case "Minutes":
                            // The "Minutes" string must stay in step with the column FieldName set
                            // in StartMachineGrid and the case in MachineProcessData.
                            grid.SetEditMode(DGridEditBoxType.NumberBox, null, true, 0, key);
                            Processed = true;
                            break;
                    }

                    // Enter is reported as handled on every column, including ones with no editor.
                    if (key == Key.Enter)
                        Processed = true;
                }
            }

            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, "Error");
            }

            return Processed;
        }
        /// <summary>
        /// Receives the finished edit for the machine grid; it returns true in every path,
        /// including the locked and failed ones.
        /// </summary>
        public  bool    MachineProcessData(DGrid grid, DGridEditBoxType EditType)
        {
            Machine     Entity;

            if (IsEnded || IsApproved)
                return true;

            Entity = (Machine)grid.EditObject;

            try
            {
                switch (grid.EditColumn.FieldName)
                {
                    case "Minutes":
                        // The explicit decimal-to-int cast truncates toward zero, so an entry of
                        // 12.7 stores 12 minutes.
                        Entity.Minutes = (int)grid.NumberBox.Amount;
                        // Marking the window dirty makes Approve refuse, and Cancel or the close
                        // control ask for confirmation, until Save runs.
                        IsChanged = true;
                        break;
                }
            }

            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, "Error");
            }

            // Runs whether or not the write succeeded.
            ProMachineGrid.RefreshGrid();
            return true;
        }
        /// <summary>
        /// Key handler for the raw material grid, with the same lock, Alt and Enter rules as
        /// MachineProcessKey but with Quantity as the only editable column.
        /// </summary>
        public  bool    RMProcessKey(DGrid grid, Key key)
        {
            bool            Processed = false;
            DGridColumn	    Column;
            RawMaterial     Entity;

            if (IsEnded || IsApproved)
                return Processed;

            Column = grid.ActiveColumns[grid.CurrentColumn];
            Entity = (RawMaterial)grid.GetCurrentDataObject();

            try
            {
                bool IsEditing = DGrid.IsEditKey( key);
                if (
                    Keyboard.IsKeyDown(Key.LeftAlt) ||
                    Keyboard.IsKeyDown(Key.RightAlt)
                    )
                    IsEditing = false;

                if (
                    IsEditing == true ||
                    key == Key.Enter
                    )
                {
                    switch (Column.FieldName)
                    {
                        case "Quantity":
                            // "Quantity" must match the FieldName used in StartMaterialGrid and
                            // the case in RMProcessData.
                            grid.SetEditMode(DGridEditBoxType.NumberBox, null, true, 3, key);
                            Processed = true;
                            break;
                    }

                    if (key == Key.Enter)
                        Processed = true;
                }
            }

            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, "Error");
            }

            return Processed;
        }
        /// <summary>
        /// Writes an edited quantity back and recomputes the row's amount; like MachineProcessData
        /// it returns true in every path.
        /// </summary>
        public  bool    RMProcessData(DGrid grid, DGridEditBoxType EditType)
        {
            RawMaterial     Entity;

            if (IsEnded || IsApproved)
                return true;

            Entity = (RawMaterial)grid.EditObject;

            try
            {
                switch (grid.EditColumn.FieldName)
                {
                    case "Quantity":
                        Entity.Quantity = grid.NumberBox.Amount;
                        // Amount is kept as Quantity times Rate, rounded with RateRoundOff:
                        // quantity 2.5 at rate 40 gives 100. Rate has no editor, so it stays as
                        // loaded.
                        Entity.Amount = Rounding.GetRounded(Entity.Quantity * Entity.Rate, Settings.Global.RateRoundOff);
                        IsChanged = true;
                        break;

                }
            }

            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, "Error");
            }

            ProRawGrid.RefreshGrid();
            return true;
        }
        /// <summary>
        /// Approval proceeds only when IsChanged is false; otherwise the user is told to save or
        /// exit first.
        /// </summary>
        private void Approve_Click(object sender, RoutedEventArgs e)
        {
            if (IsChanged == false)
            {
                if (AlertBox.MessageBoxEx("Please read this carefully.\n\nApprove this Production Order\nfor use in transactions.\n\nOnce approved you can NOT revert it or\nmodify Planning for Raw Materials or Machines thereafter.\nBut you can continue modifying Machine Scheduling\nuntil the Production Order is completed.\n\nAre you sure you want to approve this Production Order ?", "Approve Production Order", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    SqlConnection       Connection = null;

                    try
                    {
                        Connection = ConnectionString.GetConnection();

                        // The stored procedure receives operator, session and order id;
                        // CommandTimeout 0 removes the client-side time limit.
                        SqlCommand Command = new SqlCommand("EXEC ONEX.APPROVEPRODUCTION @OPERATOR, @SESSION, @PRODUCTION; ", Connection);
                        Command.CommandTimeout = 0;
                        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                        Command.Parameters.AddWithValue("@PRODUCTION", Production);
                        Command.ExecuteNonQuery();
                    }

                    catch (Exception Error)
                    {
                        ExceptionMessage.ShowError(Error, "Approve Production Order");
                    }

                    finally
                    {
                        // Runs on success and failure; Connection is still null if GetConnection
                        // threw.
                        ConnectionString.CloseConnection(Connection);
                    }
                }
            }
            else
                AlertBox.MessageBoxEx("Please make sure that\nall the required changes for Raw Materials and Machines\nare made and saved before approving this Production Order !\n\nYou can discard changes by clicking on Exit.", "Approve Production Order", MessageBoxButton.OK, MessageBoxImage.Stop);

            // Reloads in every case, including a declined prompt, so the approved flag and button
            // states are read again; the task is not awaited, and ReadDataAsync catches and shows
            // its own load errors.
            this.ReadDataAsync();
        }
        /// <summary>
        /// Saves the planning only after IsValid passes, and closes the window only on success.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (this.IsValid() == true)
            {
                bool                    Success = false;
                SqlConnection           Connection = null;
                DataTable               TableP, TableM;
                DataRow                 TRow;

                try
                {
                    // Both tables come from the same general table shape and are sent as
                    // ONEX.GENERALTYPE; raw materials and machines fill different column names
                    // within it.
                    TableP = CommonSQL.GetGeneralTable();
                    TableM = CommonSQL.GetGeneralTable();

                    foreach (RawMaterial Entity in RawMaterials)
                    {
                        TRow = TableP.NewRow();
                        TRow["GOODS"] = Entity.Goods;
                        TRow["BATCH"] = Entity.Batch;
                        TRow["INOUT"] = Entity.InOut;
                        TRow["SCRAP"] = Entity.Scrap;
                        TRow["QUANTITY"] = Entity.Quantity;
                        TRow["RATE"] = Entity.Rate;
                        TRow["AMOUNT"] = Entity.Amount;
                        // A quantity of zero or less throws before any connection is opened, so
                        // nothing is sent; the catch shows the item name and the window stays open
                        // for correction.
                        if (Entity.Quantity <= decimal.Zero)
                        {
                            throw new DorlenoException(Entity.GoodsName + "\nInvalid Quantity !");
                        }
                        TableP.Rows.Add(TRow);
                    }

                    foreach (Machine Entity in Machines)
                    {
                        TRow = TableM.NewRow();
                        TRow["MACHINE"] = Entity.Id;
                        TRow["MINUTES"] = Entity.Minutes;
                        // Minutes must be positive for the same reason; a default scaled on load
                        // can truncate to 0, for example 1 minute times 0.5, and is rejected here.
                        if (Entity.Minutes <= 0)
                        {
                            throw new DorlenoException(Entity.Name + "\nInvalid Duration !");
                        }
                        TableM.Rows.Add(TRow);
                    }

                    Connection = ConnectionString.GetConnection();

                    // Sends both tables in one call as table-valued parameters, together with the
                    // operator, session and order id.
                    SqlCommand Command = new SqlCommand("EXEC ONEX.ADDPLANNING @OPERATOR, @SESSION, @PRODUCTION, @R, @M; ", Connection);
                    Command.CommandTimeout = 0;
                    Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                    Command.Parameters.AddWithValue("@SESSION", Settings.Session);
                    Command.Parameters.AddWithValue("@PRODUCTION", Production);
                    Command.Parameters.Add("@R", SqlDbType.Structured);
                    Command.Parameters["@R"].TypeName = "ONEX.GENERALTYPE";
                    Command.Parameters["@R"].Value = TableP;
                    Command.Parameters.Add("@M", SqlDbType.Structured);
                    Command.Parameters["@M"].TypeName = "ONEX.GENERALTYPE";
                    Command.Parameters["@M"].Value = TableM;
                    Command.ExecuteNonQuery();

                    Success = true;
                }

                catch (Exception Error)
                {
                    Success = false;
                    ExceptionMessage.ShowError( Error, this.Title);
                }

                finally
                {
                    ConnectionString.CloseConnection(Connection);
                }

                if (Success == true)
                {
                    AlertBox.MessageBoxEx("Saved\nProduction Planning.", this.Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    this.Close();
                }
            }
            // Runs after every outcome, including a failed validation.
            this.PushFocus();
        }
        private void Machine_Allocation(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the allocation dialog modally for this order; ReadDataAsync enables the
                // allocation button only when the order is approved.
                new MachineAllocation { Production = Production, Owner = this}.ShowDialog();
            }
            catch (Exception Error)
            {
                ExceptionMessage.ShowError(Error, this.Title);
            }
            this.PushFocus();
        }
    }
}
