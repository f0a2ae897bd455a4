/*
 * Lists, adds and deletes the barcodes of one goods item, whose id the caller sets in Goods before
 * the window loads. GetData fills an observable collection, bound to the list, from ONEX.BARCODE.
 * Each successful add or delete calls GetData again, so the list matches the database.
 */
namespace Dorleno.Goods;

using System;
using System.Collections.ObjectModel;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Windows;

using Dorleno;

/// <summary>
/// One list row: the barcode row's ID, used for deletion, and its CODE text.
/// </summary>
public class ExBarCode
	{
	public int Id {get ;set; }
	public string Barcode {get ;set; } = "";
	}

public partial class Barcodes : Window
{
public int Goods;
private ObservableCollection<ExBarCode> ExBarcodes;

public Barcodes()
	{
	InitializeComponent();
	CommonProperties.SetWindowProperties(this);
	}

private void Window_Loaded(object sender, RoutedEventArgs e)
	{
	ExBarcodes = new ObservableCollection<ExBarCode>();
	BarcodeList.ItemsSource = ExBarcodes;
	GetData();
	}

/// <summary>
/// Clears the collection first so a reload does not duplicate rows, and selects the first barcode
/// when any exist.
/// </summary>
public void GetData()
	{
	SqlConnection sqlConn = null;
		
	ExBarcodes.Clear();
	try
		{
		sqlConn = ConnectionString.GetConnection();
		SqlCommand sqlComm = new SqlCommand("SELECT * FROM ONEX.BARCODE WHERE GOODS = @GOODS;", sqlConn);
		sqlComm.Parameters.AddWithValue("@GOODS", Goods);
		DataSet D = new DataSet();
		SqlDataAdapter da = new SqlDataAdapter(sqlComm);
		DataTable T;

		da.Fill(D, "T");
		T = D.Tables["T"];
		foreach (DataRow R in T.Rows)
			{
			ExBarcodes.Add(new ExBarCode { Id = (int)R["ID"], Barcode = (string)R["CODE"]});
			}
		if (ExBarcodes.Count > 0)
			{
			BarcodeList.SelectedIndex = 0;
			}
		}
	catch (Exception ex)
		{
		this.Invalidate();
		ex.ShowError(this.Title);
		}
	finally
		{
		ConnectionString.CloseConnection(sqlConn);
		}
	// Focus returns to the list even after a load error.
	BarcodeList.Focus();
	}

private void Close_Click(object sender, RoutedEventArgs e)
	{
	this.Close();
	}

private void Add_Click(object sender, RoutedEventArgs e)
	{
	if (this.IsValid())
		{
		SqlConnection sqlConn = null;
		try
			{
			// The entered text goes through Utility.GetValidatedSQLText and is trimmed. An empty
			// result throws before any connection opens.
			string BarTxt = Utility.GetValidatedSQLText(BarText.Text).Trim();

			if (string.IsNullOrEmpty(BarTxt))
				{
				throw new DorlenoException("New Barcode is empty !");
				}

			sqlConn = ConnectionString.GetConnection();
			SqlCommand sqlComm = new SqlCommand("EXEC ONEX.ADDBARCODE @OPERATOR, @SESSION, @GOODS, @BARCODE; ", sqlConn);
			sqlComm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
			sqlComm.Parameters.AddWithValue("@SESSION", Settings.Session);
			sqlComm.Parameters.AddWithValue("@GOODS", Goods);
			sqlComm.Parameters.AddWithValue("@BARCODE", BarTxt);
			sqlComm.ExecuteNonQuery();
			GetData();
			}
		catch (Exception ex)
			{
			ex.ShowError(this.Title);
			}
		finally
			{
			ConnectionString.CloseConnection(sqlConn);
			}
		}
	}

private void Delete_Click(object sender, RoutedEventArgs e)
	{
	if (this.IsValid() && ExBarcodes.Count > 0 && BarcodeList.SelectedIndex >= 0)
		{
		ExBarCode C;

		C = (ExBarCode)BarcodeList.SelectedItem;
		if (AlertBox.MessageBoxEx(C.Barcode + "\nAre you sure you want to delete this Barcode ?",
			this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
			SqlConnection sqlConn = null;
			try
				{		
				sqlConn = ConnectionString.GetConnection();
				// CommandTimeout 0 lets the procedure run with no time limit. The row's Id, not
				// its text, is sent as @BARCODE.
				SqlCommand sqlComm = new SqlCommand("EXEC ONEX.DELETEBARCODE @OPERATOR, @SESSION, @BARCODE; ", sqlConn)
				{
				CommandTimeout = 0
				};
				sqlComm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
				sqlComm.Parameters.AddWithValue("@SESSION", Settings.Session);
				sqlComm.Parameters.AddWithValue("@BARCODE", C.Id);
				sqlComm.ExecuteNonQuery();
				GetData();
				}
			catch (Exception ex)
				{
				ex.ShowError("Delete Barcode");
				}
			finally
				{
				ConnectionString.CloseConnection(sqlConn);
				}
			}
		}
	}
}
