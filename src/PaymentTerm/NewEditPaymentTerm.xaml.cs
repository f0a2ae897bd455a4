/*
 * Creates or renames one payment term chosen by Params.ID, which the caller must set before the
 * window loads. A positive ID loads the current name for editing; zero starts a new term. Save
 * sends the name to ONEX.NEWEDITPAYMENTTERM and, for a new term, stores the returned ID back in
 * Params.ID. Params.Done tells the caller the save went through.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Data.SqlClient;

namespace Dorleno.PaymentTerm
{
	/// <summary>
	/// Interaction logic for NewEditPaymentTerm.xaml
	/// </summary>
	public partial class NewEditPaymentTerm : Window
	{
		public IOParams Params;

		public NewEditPaymentTerm ()
		{
			InitializeComponent (); CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded (object sender, RoutedEventArgs e)
		{
			try
			{
				if (Params.ID > 0)
				{
					Title = "Edit " + Title;

					GetData ();
				}
				else
				{
					Title = "New " + Title;
				}
			}
			catch (Exception ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(ex, Title);
			}

			Payment.Focus();
		}

		public void GetData ()
		{
			SqlConnection Connection = null;

			try
			{
				Connection = ConnectionString.GetConnection ();
				SqlCommand Command = new SqlCommand("SELECT NAME FROM ONEX.PAYMENTTERM WHERE ID = " + Params.ID.ToString() + ";", Connection);

				DataSet Data_Set = new DataSet();
				SqlDataAdapter Data_Adaptor = new SqlDataAdapter(Command);

				Data_Adaptor.Fill (Data_Set, "T");
				DataTable Rows = Data_Set.Tables["T"];

				// Exactly one row is expected; any other count throws, and the catch marks the
				// window invalid, so Save does nothing.
				if (Rows.Rows.Count == 1)
				{
					Payment.Text = (string) Rows.Rows[0]["NAME"];
				}
				else
				{
					throw new DorlenoException("Selected Payment Term is not available now !");
				}
			}
			catch (Exception ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError(ex, Title);
			}
			finally
			{
				ConnectionString.CloseConnection (Connection);
			}
		}

		private void Window_Close (object sender, MouseButtonEventArgs e)
		{
			Close ();
		}

		private void Cancel_Click (object sender, RoutedEventArgs e)
		{
			Close ();
		}

		private void Save_Click (object sender, RoutedEventArgs e)
		{
			if (this.IsValid())
			{
				SqlConnection Connection = null;

				try
				{
					string Text = Utility.GetValidatedSQLText(Payment.Text).Trim();

					// A blank name is rejected before any connection is opened.
					if (string.IsNullOrEmpty(Text))
					    throw new DorlenoException("Payment Term is empty !");

					Connection = ConnectionString.GetConnection ();

					SqlCommand Command = new SqlCommand("EXEC ONEX.NEWEDITPAYMENTTERM @OPERATOR, @SESSION, @ID, @NAME, @NID OUTPUT; ", Connection);

					Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
					Command.Parameters.AddWithValue("@SESSION", Settings.Session);
					Command.Parameters.AddWithValue("@ID", Params.ID);
					Command.Parameters.AddWithValue("@NAME", Text);
					Command.Parameters.Add("@NID", SqlDbType.Int);

					Command.Parameters["@NID"].Direction = ParameterDirection.Output;

					Command.ExecuteNonQuery ();

					// Only a new term (ID 0) reads @NID, while an edit keeps its ID; a new term
					// saved as ID 17 leaves Params.ID at 17.
					if (Params.ID == 0)
					{
						Params.ID = (int) Command.Parameters["@NID"].Value;
					}

					Params.Done = true;
				}
				catch (Exception ex)
				{
					ExceptionMessage.ShowError(ex, Title);
				}
				finally
				{
					ConnectionString.CloseConnection (Connection);
				}

				// Done is set only after the procedure and the ID read succeed, so the window
				// closes only on a completed save.
				if (Params.Done)
				    Close ();
				else
				    Payment.Focus ();
			}
		}
	}
}
