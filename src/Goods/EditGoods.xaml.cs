/*
 * A WPF dialog that loads one goods or service record chosen by Params.ID, lets the user edit it,
 * and writes it back through the ONEX.GOODSWRITE stored procedure. On load, GetData fills the
 * controls from GOODS joined with GOODSINFO and, for items without batch tracking, takes the rates
 * from that item's single BATCH row; each lookup control then reads its own data and permissions
 * enable or hide the rate fields. Started stays false until loading ends, so change handlers such
 * as UpdateRates and Goods_Checked do nothing while values are first filled in. Lookups cascade
 * from group to HSN to main tax, and choosing an account set or an account resets the other.
 * Save_Click checks the input, can warn about a duplicate name, and sets Params.Done so the caller
 * can tell that a save happened.
 */
using System;
using System.Data;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using Dorleno.OtherReports;
using Dorleno.Miscellaneous;
using Dorleno.Imports;

namespace Dorleno.Goods
{
  /// <summary>
  /// Interaction logic for EditGoods.xaml
  /// </summary>
  public partial class EditGoods : Window
  {
    /// <summary>
    /// Read from SPLCESS in GetData and bound to no control; its only use here is to pass it to the
    /// margin dialog in Margins_Click.
    /// </summary>
    private decimal SpecialCess;

    public EditGoods()
    {
      InitializeComponent();
      CommonProperties.SetWindowProperties(this);
    }

    /// <summary>
    /// Set by the caller before the window is shown; supplies the record ID and the IsRate/RateType
    /// focus request, and gets Done set to true after a successful save.
    /// </summary>
    public IOParams Params;

    /// <summary>
    /// False while Window_Loaded fills the form, so events raised by setting control values do not
    /// recalculate rates or show the inventory message; set true only after loading and permission
    /// setup end.
    /// </summary>
    private bool Started;

    /// <summary>
    /// Sets captions from settings, loads the record, then loads each lookup control; any failure
    /// calls Invalidate and shows the error but keeps going, so the permission and focus setup
    /// below still runs.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      SUOUnit.ToolTip = "Default unit for\nSupplies Outwards";
      NonGST.Content = "Non-" + Settings.Global.TaxSystem + " Supply";
			BNCaption.Text = Settings.BatchCaption + " Number : Warehouse";
      ROInfo.Text = "Default Levels for each Location\nand for each " + Settings.BatchCaption + ", if any.";

      try
      {
        TypeGoods.ItemsSource = ListType.GetTypeList(ListTypes.GoodsTypes);

       // GetData must run before the ReadData calls, because it assigns the IDs that each lookup
       // then reads.
       GetData();

        if (!HSN.ReadData()) this.Invalidate();
        if (!Groups.ReadData()) this.Invalidate();
        if (!Manufacturer.ReadData()) this.Invalidate();
        if (!Brand.ReadData()) this.Invalidate();
        if (!AccountSet.ReadData()) this.Invalidate();
        if (!Account.ReadData()) this.Invalidate();
        if (!MainTax.ReadData()) this.Invalidate();
        if (!PCT.ReadData()) this.Invalidate();
        if (!Vendor.ReadData()) this.Invalidate();
      }
      catch (Exception ex)
      {
        this.Invalidate();
        ExceptionMessage.ShowError(ex, Title);
      }

      TaxIncluded.IsEnabled = Settings.GoodsSetting.EditIT;

      // The non-short-circuit | on two bools gives the same result as ||: administrators can
      // always edit these, and other users only when the matching lock setting is off.
      Groups.IsEnabled = Settings.Global.IsAdministrator | (!Settings.LockGroup);
      Manufacturer.IsEnabled = Settings.Global.IsAdministrator | (!Settings.LockGroup);
      MainTax.IsEnabled = Settings.Global.IsAdministrator | (!Settings.LockTax);
      // Unlike the other three, Rates also stays disabled for batch-tracked items, which matches
      // what Batch_Checked does when the box is ticked later.
      Rates.IsEnabled = (Settings.Global.IsAdministrator | (!Settings.LockRate)) && Batch.IsChecked != true;

      // Hidden rather than Collapsed keeps the layout space, so the rate tab does not shift for
      // users without ViewRates.
      PRate.Visibility = (AccessControl.HasPermission(AccessEntity.General, AccessToken.ViewRates) ? Visibility.Visible : Visibility.Hidden);
      Cost.Visibility = (AccessControl.HasPermission(AccessEntity.General, AccessToken.ViewRates) ? Visibility.Visible : Visibility.Hidden);

      PRate.IsEnabled = AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate);
      Cost.IsEnabled = AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate);
      RateA.IsEnabled = AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate);
      RateB.IsEnabled = AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate);
      RateC.IsEnabled = AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate);
      RateD.IsEnabled = AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate);
      MRP.IsEnabled = AccessControl.HasPermission(AccessEntity.General, AccessToken.PriceUpdate);

      // Set only now, after all initial values are in place, so UpdateRates and Goods_Checked
      // start reacting to user changes only.
      Started = true;

      // With IsRate false the name box gets focus; with IsRate true the Rates tab opens and
      // RateType picks the field, e.g. "M" focuses MRP, while an unlisted code leaves focus where
      // it was.
      if (!Params.IsRate)
      {
        Goods.Focus();
        return;
      }

      Rates.IsSelected = true;

      switch(Params.RateType)
      {
        case "P" :
          PRate.Focus();
          break;
        case "M" :
          MRP.Focus();
          break;
        case "O" :
          Cost.Focus();
          break;
        case "A" :
          RateA.Focus();
          break;
        case "B" :
          RateB.Focus();
          break;
        case "C" :
          RateC.Focus();
          break;
        case "D" :
          RateD.Focus();
          break;
      }
    }

    private void Window_Close(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Ticking Batch disables both the Rates tab and the Margins button.
    /// </summary>
    private void Batch_Checked(object sender, RoutedEventArgs e)
    {
      Rates.IsEnabled = false;
      Margins.IsEnabled = false;
    }

    /// <summary>
    /// Margins is always re-enabled, but Rates ends up enabled only for administrators or when
    /// LockRate is off, because the second assignment replaces the first.
    /// </summary>
    private void Batch_Unchecked(object sender, RoutedEventArgs e)
    {
      Rates.IsEnabled = true;
      Rates.IsEnabled = Settings.Global.IsAdministrator | (!Settings.LockRate);
      Margins.IsEnabled = true;
    }

    /// <summary>
    /// Called when the group changes: if the group carries an HSN above zero, that HSN is loaded
    /// and its main tax follows; otherwise the current HSN and tax are left as they are.
    /// </summary>
    public void ReadHSN()
    {
      if (Groups.HSN > 0)
      {
        HSN.ID = Groups.HSN;
        HSN.ReadData();

        ReadMainTax();
      }
    }

    /// <summary>
    /// Loads the tax tied to the current HSN when there is one (above zero), and leaves MainTax
    /// unchanged otherwise.
    /// </summary>
    public void ReadMainTax()
    {
      if (HSN.MainTax > 0)
      {
        MainTax.ID = HSN.MainTax;
        MainTax.ReadData();
      }
    }

    private void Group_Changed(object sender, RoutedEventArgs e)
    {
      ReadHSN();
    }

    private void HSN_Changed(object sender, RoutedEventArgs e)
    {
      ReadMainTax();
    }

    /// <summary>
    /// Picking an account set calls ResetData on Account, and Account_Changed does the same the
    /// other way, so the two selections push each other out.
    /// </summary>
    private void AccountSet_Changed(object sender, RoutedEventArgs e)
    {
      if (AccountSet.ID > 0)
        Account.ResetData();
    }

    private void Account_Changed(object sender, RoutedEventArgs e)
    {
      if (Account.ID > 0)
        AccountSet.ResetData();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Fills every control from the database for Params.ID; any failure, including the NotAvail
    /// cases, is caught below, invalidates the window and shows the error.
    /// </summary>
    public void GetData()
    {
      string NotAvail = "Selected Goods or Service details\nis not available now !";
      SqlConnection Connection = null;

      try
      {
        Connection = ConnectionString.GetConnection();
        // The inner join needs a GOODSINFO row for the item, so an item without one returns no
        // rows and ends in NotAvail.
        SqlCommand Command = new SqlCommand("SELECT NAME, CODE, COUNTED, TYPE, GOODSTYPE, TRADING, INVENTORY, CAPITAL, UNIT, SUOUNIT, HSN, BATCH, ITEM, ACTIVE, " +
        "GOODSGROUP, GOODSCOMPANY, ACCOUNTSET, ACCOUNT, MAINTAX, NONGST, CESS, SPLCESS, NONADVOLCESS, PRICETABLE, RCM, ITC, TAXINCLUDED, ALLOWFRACTION, " +
        "DISCOUNT, DESCRIPTION, UNAME, SCHEDULE, MINIMUM, MAXIMUM, REORDER, ROQUANTITY, SAFETY, OUNIT, OFACTOR, PARTNUMBER, VENDOR, CHEXCLUDE, CHDISCOUNT, " +
        "CHFACTOR, CHARGE, SHORTNAME, BRAND, BATCHMETHOD, PICTURE, EXPDAYS, PRATE, MRP, COSTRATE, SRATEA, SRATEB, SRATEC, MODEL, RFID, FILTER, PARTITION, INDICATOR, GTIN, G.LONGNAME " +
        "FROM ONEX.GOODS AS G INNER JOIN ONEX.GOODSINFO AS I ON G.ID = I.GOODS WHERE G.ID = " + Params.ID.ToString() + ";", Connection);

        DataSet DataSet = new DataSet();
        SqlDataAdapter Adapter = new SqlDataAdapter(Command);
        Adapter.Fill(DataSet, "T");
        DataTable Table = DataSet.Tables["T"];

        // Needs exactly one row with a non-null DESCRIPTION. The casts below assume the other
        // columns are not null, since a DBNull in any of them throws InvalidCastException and is
        // handled by the same catch.
        if (Table.Rows.Count == 1 && Table.Rows[0]["DESCRIPTION"] != DBNull.Value)
        {
          DataRow Row = Table.Rows[0];

          Goods.Text = (string)Row["NAME"];
          Code.Text = (string)Row["CODE"];
          ServiceType.IsChecked = (((string)Row["TYPE"] == "S") ? true : false);
          TypeGoods.SetIndex((string)Row["GOODSTYPE"]);

          Trading.IsChecked = ((string)Row["TRADING"] == "Y" ? true : false);
          Inventory.IsChecked = ((string)Row["INVENTORY"] == "Y" ? true : false);
          Capital.IsChecked = ((string)Row["CAPITAL"] == "Y" ? true : false);

          Unit.ID = (int)Row["UNIT"];
          // Loads the unit entity, and the cast below assumes it is a MeasurementUnit; its Dual
          // flag and Conversion drive the sales unit list and the decimals for the stock levels.
          Unit.ReadMemoryData(true);

          MeasurementUnit Item = (MeasurementUnit)Unit.Entity;

          // Index 0 is always the main unit and index 1 the division of a dual unit; SUOUNIT "U"
          // maps to 0 and any other code to 1, and Save_Click maps back with 0 → "U" and else "D".
          SUOUnit.Items.Add(Item.Unit);
          if (Item.Dual)
          {
            SUOUnit.Items.Add(Item.Division);
            SUOUnit.SelectedIndex = (((string)Row["SUOUNIT"] == "U") ? 0 : 1);
          }
          else
          {
            SUOUnit.SelectedIndex = 0;
            SUOUnit.IsEnabled = false;
          }

          PackUnit.Text = "In " + Item.Unit + "(s)";

          HSN.ID = (int)Row["HSN"];

          Batch.IsChecked = ((string)Row["BATCH"] == "Y" ? true : false);
          // The Batch box is locked when ITEM is "Y"; it is also locked further down when the item
          // is already batch-tracked.
          Batch.IsEnabled = !((string)Row["ITEM"] == "Y");

          // Any code other than "N" counts as counted, so an unexpected value turns the box on.
          Counted.IsChecked = ((string)Row["COUNTED"] != "N");

          Active.IsChecked = ((string)Row["ACTIVE"] == "Y" ? true : false);

          Groups.ID = (int)Row["GOODSGROUP"];
          Manufacturer.ID = (int)Row["GOODSCOMPANY"];
          Brand.ID = (int)Row["BRAND"];
          AccountSet.ID = (int)Row["ACCOUNTSET"];
          Account.ID = (int)Row["ACCOUNT"];
          MainTax.ID = (int)Row["MAINTAX"];

          NonGST.IsChecked = ((string)Row["NONGST"] == "Y" ? true : false);
          CessRate.OriginalAmount = (decimal)Table.Rows[0]["CESS"];
          SpecialCess = (decimal)Table.Rows[0]["SPLCESS"];
          NAVCessRate.OriginalAmount = (decimal)Table.Rows[0]["NONADVOLCESS"];

          PCT.ID = (int)Row["PRICETABLE"];
          RCM.IsChecked = ((string)Row["RCM"] == "Y" ? true : false);
          ITC.IsChecked = ((string)Row["ITC"] == "Y" ? true : false);
          TaxIncluded.IsChecked = ((string)Row["TAXINCLUDED"] == "Y" ? true : false);
          AllowFraction.IsChecked = ((string)Row["ALLOWFRACTION"] == "Y" ? true : false);

          Discount.OriginalAmount = (decimal)Row["DISCOUNT"];

          Description.Text = (string)Row["DESCRIPTION"];
          UName.Text = (string)Row["UNAME"];
          Schedule.Text = (string)Row["SCHEDULE"];

          MIN.OriginalAmount = (decimal)Row["MINIMUM"];
          MAX.OriginalAmount = (decimal)Row["MAXIMUM"];
          ROL.OriginalAmount = (decimal)Row["REORDER"];
          ROQ.OriginalAmount = (decimal)Row["ROQUANTITY"];
          SAF.OriginalAmount = (decimal)Row["SAFETY"];

          OUnit.Text = (string)Row["OUNIT"];
          OFactor.OriginalAmount = (decimal)Row["OFACTOR"];
          PartNumber.Text = (string)Row["PARTNUMBER"];
					Shortname.Text = (string)Row["SHORTNAME"];

					Vendor.ID = (int)Row["VENDOR"];

          Excluded.IsChecked = ((string)Row["CHEXCLUDE"] == "Y" ? true : false);
          CardDiscount.OriginalAmount = (decimal)Row["CHDISCOUNT"];
          Factor.OriginalAmount = (decimal)Row["CHFACTOR"];

          // CHARGE "X" ticks the exclude box, "E" the expense box, and any other code leaves both
          // clear; Save_Click writes "N" when neither is ticked.
          LandExlude.IsChecked = ((string)Row["CHARGE"] == "X" ? true : false);
          LandExpense.IsChecked = ((string)Row["CHARGE"] == "E" ? true : false);

          // T → 0, E → 1, and any other code → 2; since Save_Click writes "M" for index 2, an
          // unknown stored code comes back as "M" after a save.
          BatchMethod.SelectedIndex = ((string)Row["BATCHMETHOD"] == "T" ? 0 :
                                       ((string)Row["BATCHMETHOD"] == "E" ? 1 : 2));

          Picture.Text = (string)Row["PICTURE"];
          Expdays.OriginalAmount = (int)Row["EXPDAYS"];
          PRate.OriginalAmount = (decimal)Row["PRATE"];
          MRP.OriginalAmount = (decimal)Row["MRP"];
          Cost.OriginalAmount = (decimal)Row["COSTRATE"];
          RateA.OriginalAmount = (decimal)Row["SRATEA"];
          RateB.OriginalAmount = (decimal)Row["SRATEB"];
          RateC.OriginalAmount = (decimal)Row["SRATEC"];

          Model.Text = (string)Row["MODEL"];

          RFID.IsChecked = ((string)Row["RFID"] == "Y" ? true : false);

          // A negative stored value means no value: e.g. -1 sets IsNull, and Save_Click writes -1
          // again for an empty box, so the round trip keeps it.
          if ((int)Row["FILTER"] >= 0)
          {
            Filter.IsNull = false;
            Filter.OriginalAmount = (int)Row["FILTER"];
          }
          else
            Filter.IsNull = true;

          if ((int)Row["PARTITION"] >= 0)
          {
            Partition.IsNull = false;
            Partition.OriginalAmount = (int)Row["PARTITION"];
          }
          else
            Partition.IsNull = true;

          Indicator.Text = (string)Row["INDICATOR"];
          GTIN.Text = (string)Row["GTIN"];
          LongName.Text = (string)Row["LONGNAME"];

          // The stock level boxes take their decimal places from the unit's conversion, so
          // quantities match how finely the unit can be split.
          int Decimals = Item.Conversion.GetDecimals();

          MIN.Decimals = Decimals;
          MAX.Decimals = Decimals;
          ROL.Decimals = Decimals;
          ROQ.Decimals = Decimals;
          SAF.Decimals = Decimals;

          // For items without batch tracking, the single BATCH row replaces the rates just read
          // from GOODS and also supplies RateD and the expiry date; zero or several rows raise
          // NotAvail. The same command and connection are reused with new text.
          if (Batch.IsChecked == false)
          {
            Command.CommandText = "SELECT PRATE, MRP, COSTRATE, SRATEA, SRATEB, SRATEC, SRATED, EXPDATE FROM ONEX.BATCH WHERE GOODS = " + Params.ID.ToString() + ";";

            DataSet = new DataSet();
            Adapter = new SqlDataAdapter(Command);
            Adapter.Fill(DataSet, "T");
            Table = DataSet.Tables["T"];

            if (Table.Rows.Count == 1)
            {
              Row = Table.Rows[0];
              PRate.OriginalAmount = (decimal)Row["PRATE"];
              MRP.OriginalAmount = (decimal)Row["MRP"];
              Cost.OriginalAmount = (decimal)Row["COSTRATE"];
              RateA.OriginalAmount = (decimal)Row["SRATEA"];
              RateB.OriginalAmount = (decimal)Row["SRATEB"];
              RateC.OriginalAmount = (decimal)Row["SRATEC"];
              RateD.OriginalAmount = (decimal)Row["SRATED"];

              if (Row["EXPDATE"] != DBNull.Value)
                ExpDate.Date = (DateTime)Row["EXPDATE"];
            }
            else
              throw new DorlenoException(NotAvail);
          }
          else
            Batch.IsEnabled = false;
        }
        else
          throw new DorlenoException(NotAvail);
      }
      catch(Exception ex)
      {
        // Invalidate runs before the message so the window is already marked bad when the error
        // shows.
        this.Invalidate();

        ExceptionMessage.ShowError(ex, Title);
      }
      finally
      {
        // Runs on every path, including when GetConnection threw and Connection is still null.
        ConnectionString.CloseConnection(Connection);
      }
    }

    /// <summary>
    /// Validates, writes the whole form in one stored procedure call, and closes only on success;
    /// every error, including the prompts that throw DorlenoException, ends in the catch and sends
    /// focus back to the name.
    /// </summary>
    private void Save_Click(object sender, RoutedEventArgs e)
    {
      if (!this.IsValid())
        return;

      SqlConnection Connection = null;

      try
      {
        // The name is passed through GetValidatedSQLText and then trimmed, so a name of only
        // spaces counts as empty.
        string GoodsName = Goods.Text.GetValidatedSQLText().Trim();
        if (string.IsNullOrEmpty(GoodsName))
          throw new DorlenoException("Goods or Service name is empty !");

        if (Unit.ID == 0)
          throw new DorlenoException("Unit is empty !");

        string GoodsCode = Code.Text.GetValidatedSQLText().Trim();

        Connection = ConnectionString.GetConnection();

        SqlCommand Command = new SqlCommand("", Connection);

        // With RepName on, looks for another record (ID differs) with the same name; ExecuteScalar
        // returns null when none is found, and answering No throws ReEnterString to stop the save.
        if (Settings.RepName)
        {
          Command.CommandText = "SELECT ID FROM ONEX.GOODS WHERE ID != " + Params.ID.ToString() + " AND NAME = @NAME";
          Command.Parameters.AddWithValue("@NAME", GoodsName);
          object ID = Command.ExecuteScalar();
          // Clearing the parameters lets @NAME be added again for the write below without a
          // duplicate name error.
          Command.Parameters.Clear();

          if (ID != null && ((int)ID) != 0)
          {
            if (MessageBox.Show(GoodsName + "\nalready exits !\n\nSave anyway ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
              throw new DorlenoException(ExceptionMessage.ReEnterString);
          }
        }

        // A packing factor below one is rejected, e.g. 0.5; this check comes after the
        // duplicate-name prompt, so a user may answer that prompt and still be stopped here.
        if (OFactor.Amount < 1)
          throw new DorlenoException("Conversion Factor\nfor Packing Unit can not be less than one !");

				// EXEC passes these arguments by position, so their order must match the
				// procedure's parameter list, not the order of the AddWithValue calls.
				string CommandText = "EXEC ONEX.GOODSWRITE @OPERATOR, @SESSION, @ID, @NAME, @CODE, @TYPE, @GOODSTYPE, @TRADING, @INVENTORY, @CAPITAL, @UNIT, @SUOUNIT, @HSN, " +
				"@BATCH, @ACTIVE, @COUNTED, @GOODSGROUP, @GOODSCOMPANY, @ACCOUNTSET, @ACCOUNT, @MAINTAX, @NONGST, @CESS, @NONADVOLCESS, @PRICETABLE, @RCM, @ITC, @TAXINCLUDED, @ALLOWFRACTION, @DISCOUNT, @DESCRIPTION, @UNAME, " +
				"@SCHEDULE, @MINIMUM, @MAXIMUM, @REORDER, @ROQUANTITY, @SAFETY, @PARTNUMBER, @OUNIT, @OFACTOR, @VENDOR, @CHEXCLUDE, " +
				"@CHDISCOUNT, @CHFACTOR, @CHARGE, @PRATE, @MRP, @COSTRATE, @SRATEA, @SRATEB, @SRATEC, @SRATED, " +
				"@REPNAME, @BRAND, @SHORT, @EXPDATE, @BATCHMETHOD, @PICTURE, @EXPDAYS, @MODEL, @RFID, @FILTER, @PARTITION, @INDICATOR, @GTIN, @LONGNAME;";

        Command.CommandText = CommandText;

        Command.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
        Command.Parameters.AddWithValue("@SESSION", Settings.Session);
        Command.Parameters.AddWithValue("@ID", Params.ID);
        Command.Parameters.AddWithValue("@NAME", GoodsName);
        Command.Parameters.AddWithValue("@CODE", GoodsCode);
        Command.Parameters.AddWithValue("@TYPE", (GoodsType.IsChecked == true ? "G" : "S"));
        // The stored type code comes from the bound list at the selected index; with no selection
        // the index is -1 and the lookup throws, which the catch reports.
        Command.Parameters.AddWithValue("@GOODSTYPE", ((ObservableCollection<ListType>)TypeGoods.ItemsSource)[TypeGoods.SelectedIndex].Type);
        Command.Parameters.AddWithValue("@TRADING", (Trading.IsChecked == true ? "Y" : "N"));
        Command.Parameters.AddWithValue("@INVENTORY", (Inventory.IsChecked == true ? "Y" : "N"));
        Command.Parameters.AddWithValue("@CAPITAL", (Capital.IsChecked == true ? "Y" : "N"));
        Command.Parameters.AddWithValue("@UNIT", Unit.ID);
        Command.Parameters.AddWithValue("@SUOUNIT", (SUOUnit.SelectedIndex == 0 ? "U" : "D"));
        Command.Parameters.AddWithValue("@HSN", HSN.ID);
        Command.Parameters.AddWithValue("@BATCH", (Batch.IsChecked == true ? "Y" : "N"));
        Command.Parameters.AddWithValue("@ACTIVE", (Active.IsChecked == true ? "Y" : "N"));
        Command.Parameters.AddWithValue("@COUNTED", (Counted.IsChecked == true ? "Y" : "N"));
        Command.Parameters.AddWithValue("@GOODSGROUP", Groups.ID);
        Command.Parameters.AddWithValue("@GOODSCOMPANY", Manufacturer.ID);
        Command.Parameters.AddWithValue("@ACCOUNTSET", AccountSet.ID);
        Command.Parameters.AddWithValue("@ACCOUNT", Account.ID);
        Command.Parameters.AddWithValue("@MAINTAX", MainTax.ID);
        // The NonGST box only takes effect when no main tax is selected (ID zero or below).
        if (MainTax.ID > 0)
          Command.Parameters.AddWithValue("@NONGST", "N"); //  If a main tax rate is selected, this is not a NonGST goods / service
        else
          Command.Parameters.AddWithValue("@NONGST", (NonGST.IsChecked == true ? "Y" : "N"));
        Command.Parameters.AddWithValue("@CESS", CessRate.Amount);
				Command.Parameters.AddWithValue("@NONADVOLCESS", this.NAVCessRate.Amount);
				Command.Parameters.AddWithValue("@PRICETABLE", PCT.ID);
        Command.Parameters.AddWithValue("@RCM", (RCM.IsChecked == true ? "Y" : "N"));
        Command.Parameters.AddWithValue("@ITC", (ITC.IsChecked == true ? "Y" : "N"));
        Command.Parameters.AddWithValue("@TAXINCLUDED", (TaxIncluded.IsChecked == true ? "Y" : "N"));
        Command.Parameters.AddWithValue("@ALLOWFRACTION", (AllowFraction.IsChecked == true ? "Y" : "N"));
        Command.Parameters.AddWithValue("@DISCOUNT", Discount.Amount);
        Command.Parameters.AddWithValue("@DESCRIPTION", Description.Text.GetValidatedSQLText().Trim());
        Command.Parameters.AddWithValue("@UNAME", UName.Text.GetValidatedSQLText().Trim());
        Command.Parameters.AddWithValue("@SCHEDULE", Schedule.Text.GetValidatedSQLText().Trim());
        Command.Parameters.AddWithValue("@MINIMUM", MIN.Amount);
        Command.Parameters.AddWithValue("@MAXIMUM", MAX.Amount);
        Command.Parameters.AddWithValue("@REORDER", ROL.Amount);
        Command.Parameters.AddWithValue("@ROQUANTITY", ROQ.Amount);
				Command.Parameters.AddWithValue("@SAFETY", SAF.Amount);
				Command.Parameters.AddWithValue("@PARTNUMBER", PartNumber.Text.GetValidatedSQLText().Trim());
				Command.Parameters.AddWithValue("@OUNIT", OUnit.Text.GetValidatedSQLText().Trim());
        Command.Parameters.AddWithValue("@OFACTOR", OFactor.Amount);
        Command.Parameters.AddWithValue("@VENDOR", Vendor.ID);
        Command.Parameters.AddWithValue("@CHEXCLUDE", (Excluded.IsChecked == true ? "Y" : "N"));
        Command.Parameters.AddWithValue("@CHDISCOUNT", CardDiscount.Amount);
        Command.Parameters.AddWithValue("@CHFACTOR", Factor.Amount);
        // If both charge boxes are ticked, exclude ("X") wins over expense ("E").
        if (LandExlude.IsChecked == true || LandExpense.IsChecked == true)
        {
          if (LandExlude.IsChecked == true)
            Command.Parameters.AddWithValue("@CHARGE", "X");
          else
            Command.Parameters.AddWithValue("@CHARGE", "E");
        }
        else
          Command.Parameters.AddWithValue("@CHARGE", "N");
        Command.Parameters.AddWithValue("@PRATE", PRate.Amount);
        Command.Parameters.AddWithValue("@MRP", MRP.Amount);
        Command.Parameters.AddWithValue("@COSTRATE", Cost.Amount);
        Command.Parameters.AddWithValue("@SRATEA", RateA.Amount);
        Command.Parameters.AddWithValue("@SRATEB", RateB.Amount);
        Command.Parameters.AddWithValue("@SRATEC", RateC.Amount);
        Command.Parameters.AddWithValue("@SRATED", RateD.Amount);
        Command.Parameters.AddWithValue("@REPNAME", (Settings.RepName ? "Y" : "N"));
        Command.Parameters.AddWithValue("@BRAND", Brand.ID);
        Command.Parameters.AddWithValue("@SHORT", Shortname.Text.GetValidatedSQLText().Trim());
        // An empty expiry date is sent as DBNull so the procedure gets SQL NULL.
        if (ExpDate.Date != null)
          Command.Parameters.AddWithValue("@EXPDATE", ExpDate.Date);
        else
          Command.Parameters.AddWithValue("@EXPDATE", DBNull.Value);
        Command.Parameters.AddWithValue("@BATCHMETHOD", (BatchMethod.SelectedIndex == 0 ? "T" : (BatchMethod.SelectedIndex == 1 ? "E" : "M")));
        Command.Parameters.AddWithValue("@PICTURE", Picture.Text.Trim());
        Command.Parameters.AddWithValue("@EXPDAYS", (int)Expdays.Amount);
		    Command.Parameters.AddWithValue("@MODEL", Model.Text.GetValidatedSQLText().Trim());
        Command.Parameters.AddWithValue("@RFID", RFID.IsChecked.Value ? "Y" : "N");
        // Empty Filter and Partition boxes are sent as -1, the same sentinel GetData reads back as
        // empty.
        Command.Parameters.AddWithValue("@FILTER", Filter.IsNull ? -1 : (int)Filter.Amount);
        Command.Parameters.AddWithValue("@PARTITION", Partition.IsNull ? -1 : (int)Partition.Amount);
        Command.Parameters.AddWithValue("@INDICATOR", Indicator.Text.GetValidatedSQLText().Trim());
        Command.Parameters.AddWithValue("@GTIN", GTIN.Text.GetValidatedSQLText().Trim());
        Command.Parameters.AddWithValue("@LONGNAME", LongName.Text.GetValidatedSQLText().Trim());
        Command.ExecuteNonQuery();

        // Set only after ExecuteNonQuery returns, so any exception leaves Done false and keeps the
        // window open.
        Params.Done = true;
      }
      catch (Exception ex)
      {
        ExceptionMessage.ShowError(ex, Title);
      }
      finally
      {
        ConnectionString.CloseConnection(Connection);
      }

      if (Params.Done)
        Close();
      else
        Goods.Focus();
    }

    /// <summary>
    /// Fills sale rates A to D from the price calculation table; runs only after loading, for items
    /// without batch tracking, with a table chosen and a cost above zero, e.g. cost 0 leaves the
    /// rates as typed.
    /// </summary>
    public void UpdateRates()
    {
      if (!Started)
        return;

      if (Batch.IsChecked == false && PCT.ID > 0 && Cost.Amount > 0)
			{
        // The helper gets the table, cost and MRP; if it reports no success, the rates and the
        // icon stay as they were.
        RatesFromPCT Rates = RatesFromPCT.GetRatesFromPCT(PCT.ID, Cost.Amount, MRP.Amount);

        if(Rates.Success)
        {
          RateA.OriginalAmount = Rates.RateA;
          RateB.OriginalAmount = Rates.RateB;
          RateC.OriginalAmount = Rates.RateC;
          RateD.OriginalAmount = Rates.RateD;
          PCTIcon.ToolTip = "Rates are updated\nusing Price Calculation Method";
          PCTIcon.Visibility = Visibility.Visible;
        }
      }
    }

    private void PCT_Changed(object sender, RoutedEventArgs e)
    {
      UpdateRates();
    }

    private void CostMRP_NumberBoxLeave(object sender, RoutedEventArgs e)
    {
      UpdateRates();
    }

    /// <summary>
    /// Copies the current values, including the unbound SpecialCess, into a RateAndMargin snapshot
    /// and shows it modally; nothing from the dialog is written back to this form.
    /// </summary>
    private void Margins_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        RateAndMargin Rate = new RateAndMargin();

        Rate.Goods = Goods.Text;
        Rate.MainTax = MainTax.ID;
        Rate.Cess = CessRate.Amount;
        Rate.SplCess = SpecialCess;

        Rate.Purchase = PRate.Amount;
        Rate.RateA = RateA.Amount;
        Rate.RateB = RateB.Amount;
        Rate.RateC = RateC.Amount;
        Rate.RateD = RateD.Amount;
        Rate.Cost = Cost.Amount;
        Rate.MRP = MRP.Amount;
        Rate.IsTaxIncluded = TaxIncluded.IsChecked.Value;

        new RateMargin { Margin = Rate, Owner = this }.ShowDialog();
      }
      catch (Exception ex)
      {
        ExceptionMessage.ShowError(ex, Title);
      }
    }

    /// <summary>
    /// When the item is left out of inventory, tells the user and names the Options tab by its
    /// header so they can find the setting.
    /// </summary>
    public void InventoryCheck()
    {
      if(Inventory.IsChecked == false)
			{
        MessageBox.Show(Goods.Text + "\nThis item is not included in Inventory Value.\nIf change is needed, select tab " + ((HeaderedContentControl)Options).Header?.ToString() + ".", "Edit", MessageBoxButton.OK, MessageBoxImage.Information);
      }
    }

    /// <summary>
    /// Guarded by Started so that loading a goods record does not show the inventory message.
    /// </summary>
    private void Goods_Checked(object sender, RoutedEventArgs e)
    {
      if (Started)
        InventoryCheck();
    }

    /// <summary>
    /// This handler and LandExpense_Checked clear each other, so at most one charge option stays
    /// ticked through the UI.
    /// </summary>
    private void LandExclude_Checked(object sender, RoutedEventArgs e)
    {
      LandExpense.IsChecked = false;
    }

    private void LandExpense_Checked(object sender, RoutedEventArgs e)
    {
      LandExlude.IsChecked = false;
    }

    /// <summary>
    /// Opens the barcode dialog for this item's ID; it works on the stored record, not on unsaved
    /// edits.
    /// </summary>
    private void Barcodes_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        Barcodes Barcodes = new Barcodes();

        Barcodes.Goods = Params.ID;
        Barcodes.GoodsName.Text = Goods.Text;
        Barcodes.Owner = this;
        Barcodes.ShowDialog();
      }
      catch (Exception ex)
      {
        ExceptionMessage.ShowError(ex, Title);
      }
    }

    /// <summary>
    /// After confirming, the chosen file is saved against this goods ID at once through
    /// ImageHelper, apart from the main Save.
    /// </summary>
    private void Select_Image(object sender, RoutedEventArgs e)
    {
      if (AlertBox.MessageBoxEx("Select Image\nfrom a Local or Network Drive.\n\nIt is recommended to use an image url\nrather than a file in the local or network drive.\nEnter the url in Image Url field of Miscellaneous tab.\n\nAre you sure you want to proceed to select a local file ?", "Select Image", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
      {
        try
        {
          // An empty path means the user cancelled the picker, and nothing is saved.
          string ImageFilePath = Utility.FileExplorer(this, true);

          if (!string.IsNullOrEmpty(ImageFilePath))
          {
            ImageHelper.SaveImageFile(ImageEntity.Goods, Params.ID, ImageFilePath);

            AlertBox.MessageBoxEx("Saved\nimage file !", "Image", MessageBoxButton.OK, MessageBoxImage.Information);
          }
        }
        catch (Exception ex)
        {
          ExceptionMessage.ShowError(ex, Title);
        }
      }
    }

    /// <summary>
    /// Opens the long text editor for this item in edit mode; the text is handled by that dialog,
    /// not by Save_Click.
    /// </summary>
    private void Edit_Description(object sender, RoutedEventArgs e)
    {
      try
      {
				new LongText { Goods = Params.ID, GoodsName = Goods.Text, IsEdit = true }.ShowDialog();
			}
      catch (Exception ex)
      {
        ExceptionMessage.ShowError(ex, Title);
      }
    }

    private void Show_Image(object sender, RoutedEventArgs e)
    {
      try
      {
        // Shows the stored image for this goods ID and name.
        new DisplayImage { ImageEntity = ImageEntity.Goods, ID = Params.ID, EntityName = Goods.Text }.ShowDialog();
      }
      catch (Exception ex)
      {
        ExceptionMessage.ShowError(ex, Title);
      }
    }

    /// <summary>
    /// Only puts the uploaded file's URL into the Picture box; the URL is stored when the user
    /// saves the form.
    /// </summary>
    private void Upload_Image(object sender, RoutedEventArgs e)
    {
      ImageLoader Importer = new ImageLoader();

      Importer.Owner = this;
      Importer.ShowDialog();

      if (!string.IsNullOrEmpty(Importer.FileUrl))
        Picture.Text = Importer.FileUrl;
    }

    /// <summary>
    /// Builds a GTIN-14 from the item ID, the trimmed indicator and the partition (-1 when empty);
    /// an empty result means it could not be built and a warning is shown, and the GTIN box is
    /// stored only on Save.
    /// </summary>
    private void Get_GTIN(object sender, RoutedEventArgs e)
    {
      string GTIN14 = RFIDDecoder.BuildGTIN14(Params.ID, Indicator.Text.Trim(), Partition.IsNull ? -1 : (int)Partition.Amount);

      if (!string.IsNullOrEmpty(GTIN14))
        GTIN.Text = GTIN14;
      else
        AlertBox.MessageBoxEx("Cound not generate GTIN !\nPlease check RFID Settings.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
    }
  }
}
