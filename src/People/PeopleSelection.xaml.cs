/*
 * Lets the user pick one active person from a grid and returns the choice through RetParams, which
 * the caller must fill before the window loads. Loading runs StartGrid first, so the columns and
 * data source exist before SetFilter and RepositionNew use them. It then applies the
 * active-and-account filter and moves to any preselected person. Enter or Select copies the
 * current row's ID, name, addresses and control account into RetParams and closes. Escape or
 * Cancel only closes. New and Ledger open other dialogs over the same grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using Dorleno.OtherReports;

namespace Dorleno.People
{
	/// <summary>
	/// Interaction logic for PeopleSelection.xaml
	/// </summary>
	public partial class PeopleSelection : Window
	{
		/// <summary>
		/// Stays false until Window_Loaded has loaded the grid, so Account_Changed cannot refilter
		/// the grid while the form is still being set up, including while the account is filled
		/// from RetParams, or after loading failed.
		/// </summary>
		private bool Started = false;

		/// <summary>
		/// Carries the caller's starting Account, AccountName and ID in and the chosen person out;
		/// Cancelled is cleared only by a successful Select.
		/// </summary>
		public ReturnValue RetParams { get; set; }

		public PeopleSelection ()
		{
			InitializeComponent (); CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded (object sender, RoutedEventArgs e)
		{
			Title = "Select " + GlobalStrings.Person;
			NewPeople.Content = $"_New {GlobalStrings.Person}";

			try
			{
				StartGrid ();

				// A positive account fixes the filter to that control account and disables the
				// box, so the user cannot widen the list.
				if (RetParams.Account > 0)
				{
					Account.ID = RetParams.Account;
					Account.EntityName = RetParams.AccountName;
					Account.IsEnabled = false;
				}

				SetFilter ();

				// A positive ID moves the cursor to that person once the filtered rows are in
				// place.
				if (RetParams.ID > 0)
				{
					PeopleGrid.RepositionNew (RetParams.ID.ToString());
				}

				Started = true;
			}
			catch (Exception ex)
			{
				// A failure here marks the window invalid, and since Select and Ledger both check
				// IsValid, they then do nothing.
				this.Invalidate();
				ExceptionMessage.ShowError (ex, Title);
			}

			PushFocus ();
		}

		public void SetFilter ()
		{
			// Always limits the list to active people. With account 42 the clause becomes ACTIVE =
			// 'Y' AND ACCOUNT = 42; with no account (ID 0) only the first part is used.
			string AWhere = "ACTIVE = 'Y'";

			if (Account.ID > 0)
			{
				AWhere += " AND ACCOUNT = " + Account.ID.ToString();
			}

			PeopleGrid.AddWhere ("AC", AWhere); PeopleGrid.Reset ();
		}

		private void Account_Changed (object sender, RoutedEventArgs e)
		{
			if (Started) { SetFilter (); PushFocus (); }
		}

		public void StartGrid ()
		{
			// DGridColumn (DGridColumnType, DGrid)
			DGridColumn NewColumn = new DGridColumn (DGridColumnType.TextBox, PeopleGrid);

			// String DataType
			NewColumn.DataType = DGridDataType.String;
			NewColumn.Header = "Name";
			NewColumn.Footer = "";
			NewColumn.FieldName = "NAME";
			NewColumn.IsSortColumn = true;
			NewColumn.FillGrid = true;
    
			PeopleGrid.Columns.Add ( NewColumn );

			//The below is Just a normal Checkbox column, with no function
			NewColumn = new DGridColumn ( DGridColumnType.CheckBox, PeopleGrid );
			NewColumn.Header = "P";
			NewColumn.ToolTip = "Password is Set";
			NewColumn.Footer = "";
			NewColumn.FieldName = "OLPASSWORD";
			// The P box is ticked when OLPASSWORD holds any non-empty text; null or empty shows
			// unticked.
			NewColumn.GetBool = delegate (string Value) { return !string.IsNullOrEmpty(Value); };
			NewColumn.HorizontalContentAlignment = HorizontalAlignment.Center;

			PeopleGrid.Columns.Add ( NewColumn );

			// String DataType
			NewColumn = new DGridColumn (DGridColumnType.TextBox, PeopleGrid);
			NewColumn.DataType = DGridDataType.String;
			NewColumn.Header = "Mobile";
			NewColumn.Footer = "";
			NewColumn.FieldName = "MOBILE";
			// Mobile and Control Account carry function expressions over POSADDRESS and ACCOUNT,
			// which are also added below as hidden columns.
			NewColumn.Function = "ONEX.PEOPLEMOBILE (POSADDRESS)";

			PeopleGrid.Columns.Add ( NewColumn );

			// String DataType
			NewColumn = new DGridColumn (DGridColumnType.TextBox, PeopleGrid);
			NewColumn.DataType = DGridDataType.String;
			NewColumn.Header = "Control Account";
			NewColumn.Footer = "";
			NewColumn.FieldName = "ANAME";
			NewColumn.Function = "ONEX.GETACCOUNT (ACCOUNT)";

			PeopleGrid.Columns.Add ( NewColumn );

			// Integer DataType
			NewColumn = new DGridColumn (DGridColumnType.TextBox, PeopleGrid);
			// The hidden columns stay in the grid so Select and Ledger can read POSADDRESS,
			// ADDRESS, ACCOUNT and ID from the current row.
			NewColumn.DataType = DGridDataType.Integer;
			NewColumn.Header = "POS";
			NewColumn.Footer = "";
			NewColumn.FieldName = "POSADDRESS";
			NewColumn.Hidden = true;
			NewColumn.HorizontalContentAlignment = HorizontalAlignment.Right;

			PeopleGrid.Columns.Add ( NewColumn );

			// Integer DataType
			NewColumn = new DGridColumn (DGridColumnType.TextBox, PeopleGrid);
			NewColumn.DataType = DGridDataType.Integer;
			NewColumn.Header = "ADR";
			NewColumn.Footer = "";
			NewColumn.FieldName = "ADDRESS";
			NewColumn.Hidden = true;
			NewColumn.HorizontalContentAlignment = HorizontalAlignment.Right;

			PeopleGrid.Columns.Add ( NewColumn );

			// Integer DataType
			NewColumn = new DGridColumn (DGridColumnType.TextBox, PeopleGrid);
			NewColumn.DataType = DGridDataType.Integer;
			NewColumn.Header = "ACT";
			NewColumn.Footer = "";
			NewColumn.FieldName = "ACCOUNT";
			NewColumn.Hidden = true;
			NewColumn.HorizontalContentAlignment = HorizontalAlignment.Right;

			PeopleGrid.Columns.Add ( NewColumn );

			// Integer DataType
			NewColumn = new DGridColumn (DGridColumnType.TextBox, PeopleGrid);
			NewColumn.DataType = DGridDataType.Integer;
			NewColumn.Header = "ID";
			NewColumn.Footer = "";
			NewColumn.FieldName = "ID";
			NewColumn.IsPrimaryKey = true;
			NewColumn.Hidden = true;
			NewColumn.HorizontalContentAlignment = HorizontalAlignment.Right;

			PeopleGrid.Columns.Add ( NewColumn );

			PeopleGrid.ProcessKey = new DGridProcessKey (ProcessKey);

			PeopleGrid.BrowseData = new SQLBrowse ( PeopleGrid, ConnectionString.Database, "ONEX.PEOPLE", null,null);

			PeopleGrid.Start ();
		}

		/// <summary>
		/// Returns true only for Enter and Escape, marking them as handled; every other key returns
		/// false.
		/// </summary>
		public bool ProcessKey (DGrid Grid, Key Key)
		{
			bool Handled = false;

			switch (Key)
			{
			    case Key.Enter :   Select (); Handled = true; break;
			    case Key.Escape :   Cancel (); Handled = true; break;
			}

			return Handled;
		}

		private void Select ()
		{
			// Does nothing on an invalid window or an empty grid.
			if (this.IsValid() && PeopleGrid.HasRows())
			{
				try
				{
					FieldValue CheckField;

					// Each field is written into RetParams as soon as it is read. If a later field
					// is missing, the exception leaves the earlier ones already written, Cancelled
					// unchanged and the window open.
					CheckField = PeopleGrid.GetCurrentFieldValue ("ID");

					if (CheckField.Present)
					    RetParams.ID =  (int) CheckField.Value;
					else
					    throw new DorlenoException(ErrorStrings.DataReadError);

					CheckField = PeopleGrid.GetCurrentFieldValue("NAME");
					if (CheckField.Present)
					    RetParams.Name = (string) CheckField.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);


                    CheckField = PeopleGrid.GetCurrentFieldValue("ADDRESS");
					if (CheckField.Present)
					    RetParams.Address =  (int) CheckField.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);


                    CheckField = PeopleGrid.GetCurrentFieldValue("POSADDRESS");
					if (CheckField.Present)
					    RetParams.POSAddress =  (int) CheckField.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

					CheckField = PeopleGrid.GetCurrentFieldValue("ACCOUNT");
					if (CheckField.Present)
					    RetParams.ControlAccount = (int) CheckField.Value;
                    else
                        throw new DorlenoException(ErrorStrings.DataReadError);

                    RetParams.Cancelled = false; Close();
				}
				catch (Exception e)
				{
					ExceptionMessage.ShowError (e, Title);
				}
			}
		}

		private void Cancel ()
		{
			// Closes without touching RetParams, so the caller sees the values it passed in.
			Close ();
		}

		public void PushFocus ()
		{
			PeopleGrid.Focus ();
		}

		#region Events

		private void Close_Click (object sender, MouseButtonEventArgs e)
		{
			Cancel ();
		}

		private void Cancel_Click (object sender, RoutedEventArgs e)
		{
			Cancel ();
		}

		private void Select_Click (object sender, RoutedEventArgs e)
		{
			Select (); PushFocus ();
		}

		private void NewPeople_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				PeopleList List_Form = new PeopleList { Owner = this };
				List_Form.ShowDialog();

				// A positive LastID from the list form moves to that person; otherwise the grid is
				// refreshed to pick up any edits.
				if (List_Form.LastID > 0)
				{
					PeopleGrid.RepositionNew (List_Form.LastID.ToString());
				}
				else
				{
					PeopleGrid.RepositionRefresh();
				}
			}
			catch (Exception ex)
			{
				ExceptionMessage.ShowError(ex, "Error");
			}

			PushFocus();
		}

		private void Ledger_Click (object sender, RoutedEventArgs e)
		{
			if (this.IsValid() && PeopleGrid.HasRows())
			{
				try
				{
					int PeopleID = 0;

					FieldValue CheckField;

					// Only the current row's ID is needed; the ledger dialog is modal, so focus
					// returns to the grid after it closes.
					CheckField = PeopleGrid.GetCurrentFieldValue ("ID");

					if (CheckField.Present)
					    PeopleID = (int) CheckField.Value;
					else
					    throw new DorlenoException(ErrorStrings.DataReadError);

					CVLedger Ledger = new CVLedger ()
					{
						People = PeopleID,

						Owner = this
					}; Ledger.ShowDialog();
				}
				catch (Exception ex)
				{
					ExceptionMessage.ShowError (ex, Title);
				}
			}

			PushFocus();
		}
		#endregion
	}
}
