/*
 * Stages journal lines in an in-memory table and then loads them into the FinList of a FinBox
 * form. Callers add rows with AddItem and then call ImportAsync. ImportAsync clears the form's
 * list and grid, checks each staged row and appends one finance object per row through AddAccount
 * and GetNewFinanceObject. The form is disabled and shows its wait state during the import, and it
 * is re-enabled and refreshed afterwards, even on failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using Dorleno.Documents;

namespace Dorleno
{
    public class FinBoxImport
    {
        /// <summary>
        /// Staging table with ACCOUNT, NAME, DEBIT and CREDIT columns; rows accumulate across
        /// AddItem calls and nothing here clears them.
        /// </summary>
        public DataTable T;
        public FinBox F;
        public FinBoxImport(FinBox f)
        {
            F = f;
            T = new DataTable();
            DataColumn Column = new DataColumn("ACCOUNT", typeof(int));
            T.Columns.Add(Column);

            Column = new DataColumn("NAME", typeof(string));
            T.Columns.Add(Column);

            Column = new DataColumn("DEBIT", typeof(decimal));
            T.Columns.Add(Column);

            Column = new DataColumn("CREDIT", typeof(decimal));
            T.Columns.Add(Column);
        }

        public void AddItem(int Account, string Name, decimal Debit, decimal Credit)
        {
            DataRow R = T.NewRow();
            R["ACCOUNT"] = Account;
            R["NAME"] = Name;
            R["DEBIT"] = Debit;
            R["CREDIT"] = Credit;
            T.Rows.Add(R);
        }

        public async Task<bool> ImportAsync()
        {
            bool Done = false;
            int Count = 0;
            F.StartWait();
            F.IsEnabled = false;
            try
            {
                if (T.Rows.Count > 0)
                {
                    await Task.Delay(50);
                    F.FinList.Clear();
                    F.FinGrid.Reset();

                    foreach (DataRow R in T.Rows)
                    {
                        int Account = (int)R["ACCOUNT"];
                        string Name = (string)R["NAME"];
                        decimal Debit = (decimal)R["DEBIT"];
                        decimal Credit = (decimal)R["CREDIT"];
                        // Each row needs a positive account and exactly one positive side. Debit
                        // 100 with Credit 0 passes, while 0 and 0, or 100 and 100, reach the
                        // invalid message. Debit 100 with Credit -5 passes this test and is
                        // stopped by the negative check below. Rows added before a failing row
                        // stay in the list, because the exception only ends the loop.
                        if (Account > 0 && (Debit > 0 || Credit > 0) && !(Debit > 0 && Credit > 0))
                        {
                            if (Debit >= 0 && Credit >= 0)
                            {
                                AddAccount(Account, Name, Debit, Credit);
                                Count++;
                            }
                            else
                            {
                                throw new DorlenoException("Can not Import !\nAmount is negative for one or more Items.");
                            }
                        }
                        else
                        {
                            throw new DorlenoException("Invalid Account or Debit or Credit !");
                        }
                    }
                }
                else
                {
                    throw new DorlenoException("No Item to Import !");
                }
                Done = true;
            }
            catch (Exception Ex)
            {
                Done = false;
                ExceptionMessage.ShowError(Ex, "Import Journal");
            }
            finally
            {
                // Runs on success and failure alike, so the form is re-enabled and leaves its wait
                // state either way.
                F.IsEnabled = true;
                F.StopWait();
                F.UpdateDisplay();
                F.PushFocus();
            }
            return Done;
        }

        public FinanceObject GetNewFinanceObject()
        {
            // A new object is added to the grid's backing list and the last element is taken as
            // that object, then reset before use.
            List<object> FinList = ((BrowseList)F.FinGrid.BrowseData).List;
            FinanceObject.AddObject(FinList);
            FinanceObject Item = (FinanceObject)FinList[FinList.Count - 1];
            Item.Reset();
            if (FinList.Count == 0)
            {
                F.FinGrid.Reset();
            }
            else
            {
                F.FinGrid.RepositionObjectNewRow();
            }
            return Item;
        }

        public void AddAccount(int Account, string Name, decimal Debit, decimal Credit)
        {
            // This local shadows the form field, so the form is reached through this.F below. A
            // positive Debit is stored with Credit forced to 0; otherwise Credit is stored and
            // Debit is 0.
            var F = GetNewFinanceObject();
            F.Account = Account;
            F.Name = Name;
            if (Debit > 0)
            {
                F.Debit = Debit;
                F.Credit = 0;
            }
            else
            {
                F.Debit = 0;
                F.Credit = Credit;
            }
            this.F.UpdateDisplay();
        }
    }
}
