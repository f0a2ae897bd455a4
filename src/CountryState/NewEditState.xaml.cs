/*
 * Creates or edits one ONEX.STATE row through ONEX.NEWEDITSTATE. A Params.ID above zero means
 * edit: the row is loaded and the title gains "Edit". Otherwise the title gains "New" and the form
 * starts empty. The type combo's three positions map to the stored codes S, T and Z in both
 * GetData and Save, and for a new row the procedure's output ID is copied back into Params.ID for
 * the caller.
 */
using System;
using System.Data;

using System.Windows;
using System.Windows.Input;
using Microsoft.Data.SqlClient;


namespace Dorleno.CountryState
{
	public partial class NewEditState : System.Windows.Window
	{
        /// <summary>
        /// Set by the caller. ID selects the row, or is zero for a new one, and comes back holding
        /// the new row's ID. Done turns true only after a successful save.
        /// </summary>
        public IOParams Params;

		public NewEditState()
		{
			this.InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
            // The item order matters: index 0 is S, 1 is T and 2 is Z, and both GetData and Save
            // rely on it.
            this.StateType.Items.Add(Settings.Global.StateType);
            this.StateType.Items.Add("Territory");
            this.StateType.Items.Add("Economic Zone");
            this.StateType.SelectedIndex = 0;
            try
			{
				if (this.Params.ID > 0)
				{
					this.Title = "Edit " + this.Title;
					GetData();
				}
				else
				{
					this.Title = "New " + this.Title;
				}
			}
			catch (Exception ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(ex, this.Title);
			}
			this.State.Focus();
		}
		public void GetData()
		{
			SqlConnection Connection = null;
			try
			{
				Connection = ConnectionString.GetConnection();
				SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.STATE WHERE ID = " + Params.ID.ToString() + ";", Connection);
				DataSet DataSet = new DataSet();
				SqlDataAdapter Adapter = new SqlDataAdapter(Command);
				Adapter.Fill(DataSet, "T");
				DataTable Table = DataSet.Tables["T"];
				if (Table.Rows.Count == 1)
				{
					this.State.Text = (string)Table.Rows[0]["NAME"];
					this.Code.Text = (string)Table.Rows[0]["CODE"];
					this.ShortName.Text = (string)Table.Rows[0]["SHORTNAME"];
					// Any TYPE other than T or Z, including S, leaves index 0 selected.
					if ((string)Table.Rows[0]["TYPE"] == "T") this.StateType.SelectedIndex = 1;
					if ((string)Table.Rows[0]["TYPE"] == "Z") this.StateType.SelectedIndex = 2;
				}
				else
				{
					throw new DorlenoException("Selected " + Settings.Global.StateType + " is not available now !");
				}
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
		private void Window_Close(object sender, MouseButtonEventArgs e) { this.Close(); }
		private void Cancel_Click(object sender, RoutedEventArgs e) { this.Close(); }

		private void Save_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid())
			{
				SqlConnection Connection = null;
				try
				{
					string TName = Utility.GetValidatedSQLText(this.State.Text).Trim();
					if (string.IsNullOrEmpty(TName))
					{
						throw new DorlenoException("Name is empty !");
					}
					string TCode = Utility.GetValidatedSQLText(this.Code.Text).Trim();
					if (string.IsNullOrEmpty(TCode))
					{
						throw new DorlenoException("Code is empty !");
					}
					// Example: choosing "Economic Zone" (index 2) sends Z. Any index other than 1
					// or 2 sends S.
					string TType = "S";
					if (this.StateType.SelectedIndex == 1) TType = "T";
					if (this.StateType.SelectedIndex == 2) TType = "Z";
					Connection = ConnectionString.GetConnection();
					SqlCommand Command = new SqlCommand("EXEC ONEX.NEWEDITSTATE @OPERATOR, @SESSION, @ID, @NAME, @CODE, @SHORTNAME, @TYPE, @NID OUTPUT; ", Connection);
					Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
					Command.Parameters.AddWithValue("@SESSION", Settings.Session);
					Command.Parameters.AddWithValue("@ID", this.Params.ID);
					Command.Parameters.AddWithValue("@NAME", TName);
					Command.Parameters.AddWithValue("@CODE", TCode);
					Command.Parameters.AddWithValue("@SHORTNAME", Utility.GetValidatedSQLText(this.ShortName.Text).Trim());
					Command.Parameters.AddWithValue("@TYPE", TType);
					// The output parameter needs its type and direction set before execution so
					// that its Value is filled in afterwards.
					Command.Parameters.Add("@NID", SqlDbType.Int);
					Command.Parameters["@NID"].Direction = ParameterDirection.Output;
					Command.ExecuteNonQuery();
					// Only a new row takes the returned ID; an edit keeps the ID the window was
					// opened with.
					if (this.Params.ID == 0)
					{
						this.Params.ID = (int)Command.Parameters["@NID"].Value;
					}
					this.Params.Done = true;
				}
				catch (Exception ex)
				{
					ExceptionMessage.ShowError(ex, this.Title);
				}
				finally
				{
					ConnectionString.CloseConnection(Connection);
				}

				// Read after finally so the connection is closed first. An unsaved form stays open
				// with focus on the name.
				if (this.Params.Done)
				{
                    this.Close();
				}
				else
				{
					this.State.Focus();
				}
			}
		}
	}
}
