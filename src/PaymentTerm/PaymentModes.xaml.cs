/*
 * Edits the names of up to eight payment modes held in ONEX.PAYMODE. Loading reads every row in ID
 * order and puts IDs 1 to 8 into the boxes PMA to PMH. Save checks that the names form an unbroken
 * run from the first box. It then passes all eight, empty ones included, with operator and session
 * to ONEX.SAVEPM, and closes on success.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;

namespace Dorleno.PaymentTerm
{
	/// <summary>
	/// Interaction logic for PaymentModes.xaml
	/// </summary>
	public partial class PaymentModes : Window
	{
		public PaymentModes ()
		{
			InitializeComponent (); CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded (object sender, RoutedEventArgs e)
		{
			try
			{
				GetData ();
			}
			catch (Exception ex)
			{
				this.Invalidate();
				ExceptionMessage.ShowError (ex, Title);
			}

			PMA.Focus ();
		}

		private void Cancel_Click (object sender, RoutedEventArgs e)
		{
			Close ();
		}

		public void GetData ()
		{
			SqlConnection Connection = null;

			try
			{
				Connection = ConnectionString.GetConnection ();

				SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.PAYMODE ORDER BY ID;", Connection);

				DataSet Data_Set = new DataSet();

				SqlDataAdapter Data_Adaptor = new SqlDataAdapter(Command);

				Data_Adaptor.Fill (Data_Set, "T");

				DataTable Rows = Data_Set.Tables["T"];

				for (int I = 0; I < Rows.Rows.Count; I ++)
				{
					DataRow Row = Rows.Rows[I];

					// IDs outside 1 to 8 are skipped, and a box with no matching row keeps its
					// current text; a NULL NAME fails the string cast and is reported by the catch
					// below.
					switch ((int) Row["ID"])
					{
					    case 1 : PMA.Text = (string) Row["NAME"]; break;
						case 2 : PMB.Text = (string) Row["NAME"]; break;
						case 3 : PMC.Text = (string) Row["NAME"]; break;
						case 4 : PMD.Text = (string) Row["NAME"]; break;
						case 5 : PME.Text = (string) Row["NAME"]; break;
						case 6 : PMF.Text = (string) Row["NAME"]; break;
						case 7 : PMG.Text = (string) Row["NAME"]; break;
						case 8 : PMH.Text = (string) Row["NAME"]; break;
					}
				}
			}
			catch (Exception ex)
			{
				// Errors are handled here rather than in Window_Loaded, so loading always reaches
				// the focus call; the window is still marked invalid, so Save does nothing.
				this.Invalidate();
				ExceptionMessage.ShowError (ex, Title);
			}
			finally
			{
				ConnectionString.CloseConnection (Connection);
			}
		}

		public void AddParameters (SqlCommand Command)
		{
			// EmptyFound turns true at the first blank box, and any filled box after it throws.
			// For Cash, Card, blank, Cheque, the third box sets the flag and the fourth throws.
			// Trailing blanks are sent as empty strings.
			bool EmptyFound = false;

			string Text = PMA.Text.Trim();

			// Names are trimmed first, so a box of spaces counts as empty; the first box must
			// always have a name.
			if (string.IsNullOrEmpty(Text))
			    throw new DorlenoException ("First item can not be empty !");

			Command.Parameters.AddWithValue ("@A", Text);

			Text = PMB.Text.Trim();

			if (string.IsNullOrEmpty(Text))
			    EmptyFound = true;
			else if (EmptyFound)
			    throw new DorlenoException ("No empty item in between !");

			Command.Parameters.AddWithValue ("@B", Text);

			Text = PMC.Text.Trim();

			if (string.IsNullOrEmpty(Text))
			    EmptyFound = true;
			else if (EmptyFound)
			    throw new DorlenoException ("No empty item in between !");

			Command.Parameters.AddWithValue ("@C", Text);

			Text = PMD.Text.Trim();

			if (string.IsNullOrEmpty(Text))
			    EmptyFound = true;
			else if (EmptyFound)
			    throw new DorlenoException ("No empty item in between !");

			Command.Parameters.AddWithValue ("@D", Text);

			Text = PME.Text.Trim();

			if (string.IsNullOrEmpty(Text))
			    EmptyFound = true;
			else if (EmptyFound)
			    throw new DorlenoException ("No empty item in between !");

			Command.Parameters.AddWithValue ("@E", Text);

			Text = PMF.Text.Trim();

			if (string.IsNullOrEmpty(Text))
			    EmptyFound = true;
			else if (EmptyFound)
			    throw new DorlenoException ("No empty item in between !");

			Command.Parameters.AddWithValue ("@F", Text);

			Text = PMG.Text.Trim();

			if (string.IsNullOrEmpty(Text))
			    EmptyFound = true;
			else if (EmptyFound)
			    throw new DorlenoException ("No empty item in between !");

			Command.Parameters.AddWithValue ("@G", Text);

			Text = PMH.Text.Trim();

			if (string.IsNullOrEmpty(Text))
			    EmptyFound = true;
			else if (EmptyFound)
			    throw new DorlenoException ("No empty item in between !");

			Command.Parameters.AddWithValue ("@H", Text);
		}

		private void Save_Click (object sender, RoutedEventArgs e)
		{
			if (this.IsValid())
			{
				bool OKClicked = false;

				SqlConnection Connection = null;

				try
				{
					Connection = ConnectionString.GetConnection ();

					SqlCommand Command = new SqlCommand("EXEC ONEX.SAVEPM @OPERATOR, @SESSION, @A, @B, @C, @D, @E, @F, @G, @H; ", Connection);

					Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
					Command.Parameters.AddWithValue("@SESSION", Settings.Session);

					// AddParameters runs before ExecuteNonQuery, so a rule failure throws before
					// anything is sent and lands in the catch below.
					AddParameters (Command);

					Command.ExecuteNonQuery ();

					OKClicked = true;
				}
				catch (Exception ex)
				{
					ExceptionMessage.ShowError(ex, Title);
				}
				finally
				{
					ConnectionString.CloseConnection (Connection);
				}

				// OKClicked is set only after the procedure ran without error; otherwise the
				// window stays open with focus on the first box.
				if (OKClicked)
				    Close ();
				else
				    PMA.Focus();
			}
		}
	}
}
