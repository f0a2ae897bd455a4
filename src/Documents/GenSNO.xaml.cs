using System;
using System.Data;
using System.Data.Common;
using System.Windows;

using Microsoft.Data.SqlClient;

namespace Dorleno.Documents {

	public partial class GenSNO : Window {
		public InvetoryObject I;

		public GenSNO() {
			this.InitializeComponent();

			CommonProperties.SetWindowProperties(this);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			this.Goods.Text = "Item : " + this.I.Name;
		}

		private void Cancel_Click(object sender, RoutedEventArgs e) {
			this.Close();
		}

		private void Auto_SNO(object sender, RoutedEventArgs e) {
			Boolean proceed = false;

			if (this.Quantity.Amount > 0) {
				// The cast truncates, so an amount of 3.7 generates 3 serial numbers.
				int count = (int)this.Quantity.Amount;
				if (AlertBox.MessageBoxEx("Generate " + count.ToString() + "\nSerial Numbers ?", "Generate Serial Numbers", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes) {
					SqlConnection tempConnection = null;
					try {
						tempConnection = ConnectionString.GetConnection();
						SqlCommand command = new SqlCommand("EXEC ONEX.GENERATESERIALNUMBERS @OPERATOR, @SESSION, @LOCATION, @GOODS, @COUNT, @SID OUTPUT, @EID OUTPUT; ", tempConnection);

						command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
						command.Parameters.AddWithValue("@SESSION", Settings.Session);
						command.Parameters.AddWithValue("@LOCATION", Settings.Location);
						command.Parameters.AddWithValue("@GOODS", this.I.Goods.ID);
						command.Parameters.AddWithValue("@COUNT", count);

						// SID and EID are output parameters; after execution they hold the bounds
						// of the new ID range and are read back as int.
						command.Parameters.Add("@SID", SqlDbType.Int);
						command.Parameters["@SID"].Direction = ParameterDirection.Output;

						command.Parameters.Add("@EID", SqlDbType.Int);
						command.Parameters["@EID"].Direction = ParameterDirection.Output;

						command.ExecuteNonQuery();
						int startID = (int)command.Parameters["@SID"].Value;
						int endID = (int)command.Parameters["@EID"].Value;
						// Clearing the parameters lets the same command and connection run the
						// select with a fresh parameter set.
						command.Parameters.Clear();

						command.CommandText = "SELECT * FROM ONEX.ITEM WHERE ID >= @SID AND ID <= @EID AND GOODS = @GOODS ORDER BY ID;";
						command.Parameters.AddWithValue("@SID", startID);
						command.Parameters.AddWithValue("@EID", endID);
						command.Parameters.AddWithValue("@GOODS", this.I.Goods.ID);

						DataSet tempSet = new DataSet();
						SqlDataAdapter adapter = new SqlDataAdapter(command);
						adapter.Fill(tempSet, "T");
						DataTable tempTable = tempSet.Tables["T"];

						// The list is replaced rather than appended to, so it ends up holding
						// exactly the rows in the range, ordered by ID.
						this.I.Goods.Items.Clear();
						foreach (DataRow row in tempTable.Rows) {
							ItemObject Item = new ItemObject();
							Item.ID = (int)row["ID"];
							Item.Name = (string)row["NAME"];
							Item.Code = (string)row["CODE"];
							this.I.Goods.Items.Add(Item);
						}

						// Set only after all steps succeed; an exception leaves it false, so the
						// window stays open after the error is shown.
						proceed = true;
					} catch (Exception ex) {
						ExceptionMessage.ShowError(ex, this.Title);
					} finally {
						// Runs whether or not an exception occurred, including when tempConnection
						// is still null.
						ConnectionString.CloseConnection(tempConnection);
					}
				}
			} else {
				AlertBox.MessageBoxEx("Invalid Quantity !", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}

			if (proceed) this.Close();
		}
	}
}
