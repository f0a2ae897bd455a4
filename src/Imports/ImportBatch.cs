using Microsoft.Data.SqlClient;
using Dorleno.Printing;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Dorleno.Imports;

public partial class ImportBatch : Window, IComponentConnector
{
	private DataTable UNIT;

	private DataTable GOODS;

	private DataTable BATCH;

	public List<string> ValidColumns = new List<string> { "CODE", "NAME", "EXPIRY", "MRP", "PURCHASE", "SALE", "COST", "WHOLE", "CARD", "QUANTITY", "AMOUNT" };

	private List<ImportBatchItem> Batches;

	private bool IsError;

	private bool IsValid;

	private string FileName = "";

	public ImportBatch()
	{
		InitializeComponent();
		CommonProperties.SetWindowProperties(this);
	}

	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		Batches = new List<ImportBatchItem>();
		LocationName.Text = Settings.Global.LocationName;
		HelpBox.ToolTip = GetValidColumns();
	}

	private string GetValidColumns()
	{
		return "\nFormat of CSV Import File\n\nCODE : Item Code\nNAME : Batch Name\nEXPIRY : Expiry Date in System Format\nMRP : Maximum Retail Price\nPURCHASE : Purchase Price\nSALE : Sale Price\nCOST : Cost Price (Standard Price)\nWHOLE : Wholesale Price\nCARD : Card Price\nQUANTITY : Quantity\nAMOUNT : Amount\n\n" + ((Settings.Global.BatchName != BatchName.Automatic) ? (((Settings.Global.BatchName == BatchName.Manual) ? "NAME" : ((Settings.Global.BatchName == BatchName.MRP) ? "MRP" : "SALE")) + " column with value is Mandatory\n") : "") + "Missing batches will be added automatically.\n";
	}

	private void Cancel_Click(object sender, RoutedEventArgs e)
	{
		Close();
	}

	private void Select_File(object sender, RoutedEventArgs e)
	{
		try
		{
			string text = Utility.FileExplorer(this, true, "CSV");
			if (!string.IsNullOrEmpty(text))
			{
				FileName = text;
				ImportFile.Text = FileName;
				ReadFileAsync();
			}
		}
		catch (Exception ex)
		{
			ExceptionMessage.ShowError(ex, "Error");
		}
	}

	public async Task<bool> ReadFileAsync()
	{
		IsValid = false;
		IsError = false;
		SqlConnection Connection = null;
		SelectFile.IsEnabled = false;
		ImportFile.IsEnabled = false;
		Batches.Clear();
		Wait.StartWait();
		Message.Text = "Processing. Please wait . . .";
		Message.Visibility = Visibility.Visible;
		StreamWriter SW = null;
		string ErrorFileName = Settings.Global.DataPath + "\\Error.TXT";
		try
		{
			Printer.CheckDataPath();
			SW = new StreamWriter(ErrorFileName);
			SW.WriteLine("Error Report : " + DateTime.Now.ToString(Settings.Global.DateTimeFormatString));
			SW.WriteLine("");
			Connection = await ConnectionString.GetConnectionAsync();
			IsValid = await ReadDataAsync(Connection, SW);
		}
		catch (Exception exception)
		{
			IsValid = false;
			ConnectionString.CloseConnection(Connection);
			SW?.Close();
			ExceptionMessage.ShowError(exception, base.Title);
		}
		finally
		{
			ConnectionString.CloseConnection(Connection);
			SW?.Close();
			Wait.StopWait();
			Message.Visibility = Visibility.Hidden;
			if (IsValid)
			{
				Message.Text = Batches.Count + " Items available for import.";
				Message.Visibility = Visibility.Visible;
				ImportButton.IsEnabled = true;
			}
			else
			{
				SelectFile.IsEnabled = true;
			}
		}
		if (IsError)
		{
			AlertBox.MessageBoxEx("Found errors.\nPlease click on OK to view the list of errors.", "Errors", MessageBoxButton.OK, MessageBoxImage.Hand);
			try
			{
				Printer.CheckDataPath();
				TextPrintPreview textPrintPreview = new TextPrintPreview();
				textPrintPreview.Title = "Import Batches";
				textPrintPreview.FileName = ErrorFileName;
				textPrintPreview.Owner = this;
				textPrintPreview.ShowDialog();
			}
			catch (Exception exception)
			{
				ExceptionMessage.ShowError(exception, "Error");
			}
		}
		return IsValid;
	}

	public async Task<bool> ReadDataAsync(SqlConnection Connection, StreamWriter SW)
	{
		List<string> Columns = new List<string>();
		List<int> LineNumbers = new List<int>();
		try
		{
			if (!File.Exists(FileName))
			{
				throw new DorlenoException("File\n" + FileName + "\ndoes not exist !");
			}
			string[] Lines = File.ReadAllLines(FileName);
			if (Lines.Length <= 1)
			{
				throw new DorlenoException("No Data !");
			}
			char[] Delimiter = new char[1] { ',' };
			string[] ColumnNames = Lines[0].Split(Delimiter);
			for (int i = 0; i < ColumnNames.Length; i++)
			{
				string item = ColumnNames[i].Trim().ToUpper();
				if (ValidColumns.Contains(item))
				{
					if (!Columns.Contains(item))
					{
						Columns.Add(item);
						continue;
					}
					throw new DorlenoException(item + "\nColumn is repeated !");
				}
				throw new DorlenoException(item + "\nInvalid column name !");
			}
			if (Columns.Count == 0)
			{
				throw new DorlenoException("No valid column !");
			}
			if (!Columns.Contains("CODE"))
			{
				throw new DorlenoException("CODE column is missing !" + GetValidColumns());
			}
			if (Settings.Global.BatchName == BatchName.Manual && !Columns.Contains("NAME"))
			{
				throw new DorlenoException("NAME column is missing !" + GetValidColumns());
			}
			if (Settings.Global.BatchName == BatchName.MRP && !Columns.Contains("MRP"))
			{
				throw new DorlenoException("MRP column is missing !" + GetValidColumns());
			}
			if (Settings.Global.BatchName == BatchName.Sale && !Columns.Contains("SALE"))
			{
				throw new DorlenoException("SALE column is missing !" + GetValidColumns());
			}
			SqlCommand Command = new SqlCommand("SELECT * FROM ONEX.UNIT;", Connection);
			Command.CommandTimeout = 0;
			UNIT = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
			Command.CommandText = "SELECT ID, NAME, CODE, UNIT, BATCH FROM ONEX.GOODS";
			GOODS = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
			Command.CommandText = "SELECT * FROM ONEX.BATCH";
			BATCH = await AsyncSQL.GetTable(new SqlDataAdapter(Command));
			{
				foreach (DataRow row in BATCH.Rows)
				{
					row["NAME"] = ((string)row["NAME"]).Trim().ToUpper();
				}
			}
			for (int l = 1; l < Lines.Length; l++)
			{
				string text = Lines[l].Trim();
				if (string.IsNullOrEmpty(text))
				{
					continue;
				}
				ColumnNames = text.Split(Delimiter);
				if (ColumnNames.Length != Columns.Count)
				{
					throw new DorlenoException("Line : " + l + "\nMissing or excess column(s) !");
				}
				ImportBatchItem importBatchItem = new ImportBatchItem();
				decimal Number = 0m;
				DateTime Date = DateTime.Now;
				for (int j = 0; j < Columns.Count; j++)
				{
					string Value = ColumnNames[j].Trim();
					string Column = Columns[j];
					switch (Column)
					{
					case "CODE":
						Value = Value.Trim();
						if (Value.Length > 0)
						{
							importBatchItem.Code = Value;
							GetGoods(importBatchItem, SW, l);
						}
						else
						{
							WriteError(SW, "Line : " + l + " CODE is empty", importBatchItem);
						}
						break;
					case "NAME":
						if (Settings.Global.BatchName != BatchName.Manual)
						{
							break;
						}
						Value = Utility.GetValidatedSQLText(Value).Trim();
						if (Value.Length > 0)
						{
							if (Value.Length <= 30)
							{
								importBatchItem.Name = Value;
							}
							else
							{
								WriteError(SW, "Line : " + l + " NAME is more than 30 characters", importBatchItem);
							}
						}
						else
						{
							WriteError(SW, "Line : " + l + " NAME is empty", importBatchItem);
						}
						break;
					case "EXPIRY":
						if (Value.Length <= 0)
						{
							break;
						}
						if (DateTime.TryParse(Value, out Date))
						{
							importBatchItem.Expiry = Date;
						}
						else
						{
							WriteError(SW, "Line : " + l + " Invalid EXPIRY", importBatchItem);
						}
						break;
					case "MRP":
						if (Value.Length <= 0)
						{
							break;
						}
						if (decimal.TryParse(Value, out Number))
						{
							if (Number >= 0m)
							{
								importBatchItem.MRP = Number;
								if (Number > 0m && Settings.Global.BatchName == BatchName.MRP)
								{
									importBatchItem.Name = importBatchItem.MRP.ToString(Settings.Global.NumberFormat);
								}
							}
							else
							{
								WriteError(SW, "Line : " + l + " Invalid MRP", importBatchItem);
							}
						}
						else
						{
							WriteError(SW, "Line : " + l + " Invalid MRP", importBatchItem);
						}
						break;
					case "PURCHASE":
						if (Value.Length <= 0)
						{
							break;
						}
						if (decimal.TryParse(Value, out Number))
						{
							if (Number >= 0m)
							{
								importBatchItem.Purchase = Number;
							}
							else
							{
								WriteError(SW, "Line : " + l + " Invalid PURCHASE", importBatchItem);
							}
						}
						else
						{
							WriteError(SW, "Line : " + l + " Invalid PURCHASE", importBatchItem);
						}
						break;
					case "SALE":
						if (Value.Length <= 0)
						{
							break;
						}
						if (decimal.TryParse(Value, out Number))
						{
							if (Number >= 0m)
							{
								importBatchItem.Sales = Number;
								if (Number > 0m && Settings.Global.BatchName == BatchName.Sale)
								{
									importBatchItem.Name = importBatchItem.Sales.ToString(Settings.Global.NumberFormat);
								}
							}
							else
							{
								WriteError(SW, "Line : " + l + " Invalid SALE", importBatchItem);
							}
						}
						else
						{
							WriteError(SW, "Line : " + l + " Invalid SALE", importBatchItem);
						}
						break;
					case "COST":
						if (Value.Length <= 0)
						{
							break;
						}
						if (decimal.TryParse(Value, out Number))
						{
							if (Number > 0m)
							{
								importBatchItem.Cost = Number;
							}
							else
							{
								WriteError(SW, "Line : " + l + " Invalid COST", importBatchItem);
							}
						}
						else
						{
							WriteError(SW, "Line : " + l + " Invalid COST", importBatchItem);
						}
						break;
					case "WHOLE":
						if (Value.Length <= 0)
						{
							break;
						}
						if (decimal.TryParse(Value, out Number))
						{
							if (Number > 0m)
							{
								importBatchItem.Whole = Number;
							}
							else
							{
								WriteError(SW, "Line : " + l + " Invalid WHOLE", importBatchItem);
							}
						}
						else
						{
							WriteError(SW, "Line : " + l + " Invalid WHOLE", importBatchItem);
						}
						break;
					case "CARD":
						if (Value.Length <= 0)
						{
							break;
						}
						if (decimal.TryParse(Value, out Number))
						{
							if (Number > 0m)
							{
								importBatchItem.Card = Number;
							}
							else
							{
								WriteError(SW, "Line : " + l + " Invalid CARD", importBatchItem);
							}
						}
						else
						{
							WriteError(SW, "Line : " + l + " Invalid CARD", importBatchItem);
						}
						break;
					case "QUANTITY":
						if (Value.Length <= 0)
						{
							break;
						}
						if (decimal.TryParse(Value, out Number))
						{
							if (Number >= 0m)
							{
								importBatchItem.Quantity = Number;
							}
							else
							{
								WriteError(SW, "Line : " + l + " Invalid QUANTITY", importBatchItem);
							}
						}
						else
						{
							WriteError(SW, "Line : " + l + " Invalid QUANTITY", importBatchItem);
						}
						break;
					case "AMOUNT":
						if (Value.Length <= 0)
						{
							break;
						}
						if (decimal.TryParse(Value, out Number))
						{
							if (Number >= 0m)
							{
								importBatchItem.Amount = Number;
							}
							else
							{
								WriteError(SW, "Line : " + l + " Invalid AMOUNT", importBatchItem);
							}
						}
						else
						{
							WriteError(SW, "Line : " + l + " Invalid AMOUNT", importBatchItem);
						}
						break;
					}
				}
				Batches.Add(importBatchItem);
				LineNumbers.Add(l);
			}
			for (int k = 0; k < Batches.Count; k++)
			{
				ImportBatchItem S = Batches[k];
				if (!S.IsError && (S.Quantity != 0m || S.Amount != 0m) && (S.Quantity == 0m || S.Amount == 0m))
				{
					WriteError(SW, "Line : " + LineNumbers[k] + " Invalid Quantity or Amount", S);
				}
			}
			for (int k = 0; k < Batches.Count; k++)
			{
				ImportBatchItem S = Batches[k];
				if (!S.IsError && string.IsNullOrEmpty(S.Name))
				{
					WriteError(SW, "Line : " + LineNumbers[k] + " Batch name is empty", S);
				}
			}
			for (int k = 0; k < Batches.Count; k++)
			{
				ImportBatchItem S = Batches[k];
				if (!S.IsError)
				{
					CheckRepetition(S, k, SW, LineNumbers);
				}
			}
			foreach (ImportBatchItem Batch in Batches)
			{
				if (!Batch.IsError)
				{
					GetBatch(Batch);
				}
			}
			if (Batches.Count > 0)
			{
				IsValid = true;
				foreach (ImportBatchItem Item in Batches)
				{
					if (Item.IsError)
					{
						IsValid = false;
						IsError = true;
						break;
					}
				}
			}
			Lines = null;
			Delimiter = null;
			Command = null;
		}
		catch (Exception exception)
		{
			ConnectionString.CloseConnection(Connection);
			IsValid = false;
			ExceptionMessage.ShowError(exception, "Error");
		}
		finally
		{
			ConnectionString.CloseConnection(Connection);
		}
		return IsValid;
	}

	private void WriteError(StreamWriter SW, string Error, ImportBatchItem S)
	{
		S.IsError = true;
		SW.WriteLine(Error);
	}

	private void GetGoods(ImportBatchItem S, StreamWriter SW, int Row)
	{
		string text = S.Code.ToUpper();
		for (int i = 0; i < GOODS.Rows.Count; i++)
		{
			DataRow dataRow = GOODS.Rows[i];
			if (((string)dataRow["CODE"]).Trim().ToUpper() != text)
			{
				continue;
			}
			if ((string)dataRow["BATCH"] != "Y")
			{
				WriteError(SW, "Line : " + Row + " Item with Code " + S.Code + " is not maintained batch-wise", S);
			}
			if (S.IsError)
			{
				break;
			}
			S.Goods = (int)dataRow["ID"];
			int UnitId = (int)dataRow["UNIT"];
			bool Found = false;
			foreach (DataRow row in UNIT.Rows)
			{
				if ((int)row["ID"] == UnitId)
				{
					S.Conversion = (decimal)row["CONVERSION"];
					Found = true;
					break;
				}
			}
			if (!Found)
			{
				WriteError(SW, "Line : " + Row + " Could not find Unit of Measurement", S);
			}
			break;
		}
		if (!S.IsError && S.Goods == 0)
		{
			WriteError(SW, "Line : " + Row + " Item with Code " + S.Code + " does not exist", S);
		}
	}

	private void CheckRepetition(ImportBatchItem D, int Row, StreamWriter SW, List<int> LineNumbers)
	{
		for (int i = 0; i < Batches.Count; i++)
		{
			ImportBatchItem importBatchItem = Batches[i];
			if (!importBatchItem.IsError && importBatchItem.Id != D.Id && importBatchItem.Goods == D.Goods && importBatchItem.Name.ToUpper() == D.Name.ToUpper())
			{
				WriteError(SW, "Line : " + LineNumbers[Row] + " Batch Repeated at " + LineNumbers[i], importBatchItem);
				break;
			}
		}
	}

	private void GetBatch(ImportBatchItem S)
	{
		string text = S.Name.ToUpper();
		for (int i = 0; i < BATCH.Rows.Count; i++)
		{
			DataRow dataRow = BATCH.Rows[i];
			if ((int)dataRow["GOODS"] == S.Goods && ((string)dataRow["NAME"]).Trim().ToUpper() == text)
			{
				S.Batch = (int)dataRow["ID"];
				S.Conversion = (decimal)dataRow["CONVERSION"];
				break;
			}
		}
	}

	private void Import_Click(object sender, RoutedEventArgs e)
	{
		if (Batches.Count > 0)
		{
			if (AlertBox.MessageBoxEx(Caption.Text + "\nLocation : " + Settings.Global.LocationName + "\nCurrent opening stock of the batches in the import file\nfor the selected location will be overwritten !\n\nPlease ensure that\nyou have enough backups of data before proceeding to import.\n\nAre you sure to proceed ?", Caption.Text, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				ImportBatchAsync();
			}
		}
		else
		{
			AlertBox.MessageBoxEx("Nothing to import !", Caption.Text, MessageBoxButton.OK, MessageBoxImage.Exclamation);
		}
	}

	public async Task<bool> ImportBatchAsync()
	{
		bool Done = false;
		SelectFile.IsEnabled = false;
		ImportButton.IsEnabled = false;
		Wait.StartWait();
		Message.Text = "Processing. Please wait . . .";
		Message.Visibility = Visibility.Visible;
		int Count = Batches.Count;
		int Counter = 0;
		SqlConnection Connection = null;
		try
		{
			Connection = await ConnectionString.GetConnectionAsync();
			for (int i = 0; i < Batches.Count; i++)
			{
				Done = await SaveOpenAsync(Batches[i], Connection);
				if (Done)
				{
					Counter++;
				}
			}
			Message.Text = "Imported " + Counter + " of " + Count + " Items";
		}
		catch (Exception exception)
		{
			Done = false;
			ConnectionString.CloseConnection(Connection);
			Message.Text = exception.Message;
			ExceptionMessage.ShowError(exception, base.Title);
		}
		finally
		{
			ConnectionString.CloseConnection(Connection);
			Wait.StopWait();
			AlertBox.MessageBoxEx(Message.Text, Caption.Text, MessageBoxButton.OK, MessageBoxImage.Asterisk);
		}
		return Done;
	}

	public async Task<bool> SaveOpenAsync(ImportBatchItem S, SqlConnection Connection)
	{
		bool Saved = false;
		try
		{
			SqlCommand Command = new SqlCommand("", Connection);
			if (S.Batch == 0)
			{
				Command.CommandText = "EXEC ONEX.NEWEDITBATCH @OPERATOR, @SESSION, @GOODS, @ID, @NAME, @CODE, @MANDATE, @EXPDATE, @CONVERSION, @PRATE, @MRP, @COSTRATE, @SRATEA, @SRATEB, @SRATEC, @SRATED, @ACTIVE, @NID OUTPUT; ";
				Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
				Command.Parameters.AddWithValue("@SESSION", Settings.Session);
				Command.Parameters.AddWithValue("@GOODS", S.Goods);
				Command.Parameters.AddWithValue("@ID", S.Batch);
				Command.Parameters.AddWithValue("@NAME", S.Name);
				Command.Parameters.AddWithValue("@CODE", "");
				Command.Parameters.AddWithValue("@MANDATE", DBNull.Value);
				if (S.Expiry.HasValue)
				{
					Command.Parameters.AddWithValue("@EXPDATE", S.Expiry.Value);
				}
				else
				{
					Command.Parameters.AddWithValue("@EXPDATE", DBNull.Value);
				}
				Command.Parameters.AddWithValue("@CONVERSION", S.Conversion);
				Command.Parameters.AddWithValue("@PRATE", S.Purchase);
				Command.Parameters.AddWithValue("@MRP", S.MRP);
				Command.Parameters.AddWithValue("@COSTRATE", S.Cost);
				Command.Parameters.AddWithValue("@SRATEA", S.Sales);
				Command.Parameters.AddWithValue("@SRATEB", S.Whole);
				Command.Parameters.AddWithValue("@SRATEC", S.Card);
				Command.Parameters.AddWithValue("@SRATED", 0);
				Command.Parameters.AddWithValue("@ACTIVE", "Y");
				Command.Parameters.Add("@NID", SqlDbType.Int);
				Command.Parameters["@NID"].Direction = ParameterDirection.Output;
				_ = await Command.ExecuteNonQueryAsync();
				S.Batch = (int)Command.Parameters["@NID"].Value;
			}
			if (S.Quantity > 0m)
			{
				Command.Parameters.Clear();
				decimal Quantity = Rounding.GetRounded(S.Quantity * ((S.Conversion > 0m) ? S.Conversion : 1m), RoundedFormats.Quantity);
				Command.CommandText = "EXEC ONEX.SAVEGOODSOS @OPERATOR, @SESSION, @GOODS, @BATCH, @LOCATION, @CONVERSION, @QUANTITY, @AMOUNT; ";
				Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
				Command.Parameters.AddWithValue("@SESSION", Settings.Session);
				Command.Parameters.AddWithValue("@GOODS", S.Goods);
				Command.Parameters.AddWithValue("@BATCH", S.Batch);
				Command.Parameters.AddWithValue("@LOCATION", Settings.Location);
				Command.Parameters.AddWithValue("@CONVERSION", S.Conversion);
				Command.Parameters.AddWithValue("@QUANTITY", Quantity);
				Command.Parameters.AddWithValue("@AMOUNT", S.Amount);
				_ = await Command.ExecuteNonQueryAsync();
			}
			Saved = true;
		}
		catch (Exception exception)
		{
			Saved = false;
			ExceptionMessage.ShowError(exception, "Error");
		}
		return Saved;
	}
}
