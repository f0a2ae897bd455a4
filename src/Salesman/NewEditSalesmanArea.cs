/*
 * Creates or edits one route/area or salesman record, chosen by AreaSalesman, which switches the
 * captions, the decimals of the amount field, the table read and the type code sent on save. The
 * caller sets Params first: an ID above zero loads the existing row through GetData, while zero
 * starts a blank record. Save passes the fields to a stored procedure that returns the new ID,
 * then sets Params.Done so the caller can tell a save happened.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Microsoft.Data.SqlClient;
using System.Data;
using Microsoft.Win32;

namespace Dorleno.Salesman
{
	/// <summary>
	/// Interaction logic for NewEditSalesmanArea.xaml
	/// </summary>
	public partial class NewEditSalesmanArea : Window
	{
		/// <summary>
		/// Must be set before the window loads, since Window_Loaded and GetData read it.
		/// </summary>
		public AreaSalesman AreaSalesman = AreaSalesman.Salesman;
		public string Caption { get { return AreaSalesman == AreaSalesman.Area ? "Route or Area" : "Salesman"; } }
		public IOParams Params;

		public NewEditSalesmanArea()
		{
			InitializeComponent();
			CommonProperties.SetWindowProperties(this);
		}
		#region Individual
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				DistComCaption.Text = AreaSalesman == AreaSalesman.Area ? "Distance" : "Commission";
				// A distance keeps 3 decimals and a commission keeps 2.
				DistCom.Decimals = AreaSalesman == AreaSalesman.Area ? 3 : 2;

				if (Params.ID > 0)
				{
					Title = "Edit " + Caption;
					GetData();
				}
				else
					Title = "New " + Caption;
			}
			catch (Exception ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(ex, this.Title);
			}

			SAName.Focus();
		}

		public void GetData()
		{
			SqlConnection Cnn = null;

			try
			{
				Cnn = ConnectionString.GetConnection();

				// Reads the ROUTE or SALESMAN table, matching AreaSalesman, by the caller's ID.
				SqlCommand sqlComm = new SqlCommand("SELECT * FROM ONEX." + (AreaSalesman == AreaSalesman.Area ? "ROUTE" : "SALESMAN") + " WHERE ID = " + Params.ID.ToString() + ";", Cnn); ;

				DataSet ds = new DataSet(); SqlDataAdapter da = new SqlDataAdapter(sqlComm);

				da.Fill(ds, "T"); DataTable dt = ds.Tables["T"];

				// Exactly one row is expected. Zero rows throws the "not available" error, which
				// the catch shows after invalidating the window.
				if (dt.Rows.Count == 1)
				{
					// Direct casts mean a null NAME or amount throws, and the catch below reports
					// it.
					SAName.Text = (string)dt.Rows[0]["NAME"]; DistCom.OriginalAmount = (decimal)dt.Rows[0][AreaSalesman == AreaSalesman.Area ? "DISTANCE" : "COMMISSION"]; Active.IsChecked = (string)dt.Rows[0]["ACTIVE"] == "Y" ? true : false;
				}
				else
					throw new DorlenoException("Selected " + Caption + "\nis not available now !");
			}
			catch (Exception ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(ex, this.Title);
			}
			finally
			{
				// The connection is closed whether the read succeeded or failed.
				ConnectionString.CloseConnection(Cnn);
			}
		}
		#endregion
		#region Window Functions
		private void Window_Close(object sender, MouseButtonEventArgs e)
		{
			Close();
		}
		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			Close();
		}
		private void Save_Click(object sender, RoutedEventArgs e)
		{
			if (this.IsValid())
			{
				SqlConnection Cnn = null;

				try
				{
					// The name is validated and trimmed, and a blank result is rejected before any
					// connection opens.
					string SA = Utility.GetValidatedSQLText(SAName.Text).Trim();

					if (string.IsNullOrEmpty(SA))
						throw new DorlenoException("Name is empty !");
					
					Cnn = ConnectionString.GetConnection();

					SqlCommand sqlComm = new SqlCommand("EXEC ONEX.NEWEDITAREASALESMAN @OPERATOR, @SESSION, @ID, @SA, @NAME, @DISCOM, @STATE, @COUNTRY, @ACTIVE, @NID OUTPUT; ", Cnn);

					sqlComm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
					sqlComm.Parameters.AddWithValue("@SESSION", Settings.Session);
					sqlComm.Parameters.AddWithValue("@ID", Params.ID);
					// Type code "A" for a route or area, "S" for a salesman.
					sqlComm.Parameters.AddWithValue("@SA", AreaSalesman == AreaSalesman.Area ? "A" : "S");
					sqlComm.Parameters.AddWithValue("@NAME", SA);
					sqlComm.Parameters.AddWithValue("@DISCOM", DistCom.Amount);
					sqlComm.Parameters.AddWithValue("@STATE", Settings.StateId);
					sqlComm.Parameters.AddWithValue("@COUNTRY", Settings.CountryId);
					// Sent as "Y" or "N", the same values GetData reads back.
					sqlComm.Parameters.AddWithValue("@ACTIVE", Active.IsChecked.Value ? "Y" : "N");
					sqlComm.Parameters.Add("@NID", SqlDbType.Int);
					sqlComm.Parameters["@NID"].Direction = ParameterDirection.Output;

					sqlComm.ExecuteNonQuery();

					// Only a new record takes its ID from the procedure's @NID output; an existing
					// ID is kept.
					if (Params.ID == 0)
						Params.ID = (int)sqlComm.Parameters["@NID"].Value;

					Params.Done = true;
				}
				catch (Exception ex)
				{
					ExceptionMessage.ShowError(ex, this.Title);
				}
				finally
				{

					ConnectionString.CloseConnection(Cnn);
				}

				// The window closes after a save; otherwise focus returns to the name box so the
				// user can try again.
				if (Params.Done)
					Close();
				else
					SAName.Focus();
			}
		}
		#endregion
	}
}
