/*
 * Lists coupons for one location, or for all of them, in a grid, and lets the user add or edit a
 * coupon in an overlay panel without leaving the window. Window_Loaded builds the grid columns and
 * starts the grid. From then on, SetFilter rebuilds the where clause from Location and the in-use
 * box whenever either one changes. New_Click and Edit_Click share the panel: Id holds 0 for a new
 * coupon or the selected row's key, and GetData fills the panel for an edit. Save_Click checks the
 * inputs, sends everything to one stored procedure for both insert and update, then closes the
 * panel and repositions the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Data.SqlClient;
using System.Data;

namespace Dorleno.Miscellaneous;

/// <summary>
/// Interaction logic for Coupons.xaml
/// </summary>
public partial class Coupons : Window
{
    #region Fields

    private int Id;
    /// <summary>
    /// Set only at the end of Window_Loaded, even when grid setup threw. Use_Click checks it, so a
    /// change of the in-use box before loading finishes does not filter a grid that has not been
    /// started.
    /// </summary>
    private bool Started;
    private int Location = Settings.Location;
    #endregion

    #region Constructor
    public Coupons()
    {
        InitializeComponent();
        CommonProperties.SetWindowProperties(this);
    }
    #endregion

    #region Events
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            AddContextMenu();
            StartGrid();
        }
        catch (Exception ex)
        {
            this.Invalidate();
            _ = ex.ShowError(Title);
        }

        // Set after the try rather than inside it, so the in-use box still refilters later even if
        // building the grid failed.
        Started = true;
        // The edit panel starts hidden; only MoveToMode shows it.
        NEBorder.Visibility = Visibility.Hidden;
        PushFocus();
    }

    private void StartWait()
    {
        // Disabling the whole window blocks further clicks while the database call runs.
        // Save_Click calls StopWait in its finally, so the window is enabled again on every path.
        IsEnabled = false;
        Wait.StartWait();
    }

    private void StopWait()
    {
        IsEnabled = true;
        Wait.StopWait();
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Change_Location(object sender, MouseButtonEventArgs e)
    {
        GetLocation();
    }

    private void GetLocation()
    {
        // R carries the current location into the modal dialog and the chosen ID and Name back
        // out. The dialog has closed by the time R is read, and the location changes only when the
        // choice was not cancelled.
        ReturnValue R = new();
        Locations.LocationSelection F = new();
        R.ID = Location;
        F.RetParams = R;
        F.Owner = this;
        _ = F.ShowDialog();

        if (R.Cancelled == false)
        {
            SetLocation(R);
        }
    }

    public void SetLocation(ReturnValue R)
    {
        // Both the location dialog and the "All" menu item end here, so the caption text and the
        // grid filter always change together.
        Location = R.ID;
        LocationName.Text = R.Name;
        SetFilter();
    }

    private void AddContextMenu()
    {
        // Converts the shared font family name so the menu items use the same font as the rest of
        // the window.
        FontFamilyConverter FC = new();
        ContextMenu CM = new();
        MenuItem MI = new()
        {
            Header = "Select a Location",
            FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily),
            Tag = "Select"
        };
        // Both items share Menu_Click, which tells them apart only by Tag.
        MI.Click += Menu_Click;
        _ = CM.Items.Add(MI);

        MI = new MenuItem()
        {
            Header = "All Locations",
            FontFamily = (FontFamily)FC.ConvertFromString(CommonProperties.FontFamily),
            Tag = "All"
        };
        MI.Click += Menu_Click;
        _ = CM.Items.Add(MI);

        ChangeLocation.ContextMenu = CM;
        ChangeLocation.ToolTip = "Select Location.\nTo display a menu of options right click here.";
    }

    private void Menu_Click(object sender, RoutedEventArgs e)
    {
        MenuItem MI = (MenuItem)sender;
        // "Select" opens the location dialog. Any other tag, which here is only "All", switches to
        // location 0, so SetFilter then writes "LOCATION = 0".
        if ((string)MI.Tag == "Select")
        {
            GetLocation();
        }
        else
        {
            ReturnValue R = new();
            R.ID = 0;
            R.Name = "All";
            SetLocation(R);
        }
    }
    #endregion

    #region Methods
    public void PushFocus()
    {
        _ = CouponGrid.Focus();
    }

    public void StartGrid()
    {
        // Columns are added in display order, and FieldName ties each one to a column of the
        // browsed table. Number is the sort column.
        DGridColumn dg = new(DGridColumnType.TextBox, CouponGrid)
        {
            DataType = DGridDataType.String,
            Header = "Number",
            Footer = "",
            FieldName = "NUMBER",
            IsSortColumn = true
        };
        _ = CouponGrid.Columns.Add(dg);

        // GetBool turns the stored text into a checkbox state: only "Y" gives a tick, while null
        // or any other text leaves it clear. The Series column below uses the same rule.
        dg = new DGridColumn(DGridColumnType.CheckBox, CouponGrid)
        {
            Header = "U",
            ToolTip = "In Use",
            Footer = "",
            FieldName = "ACTIVE",
            GetBool = (string s) =>
            s is null ? false : s == "Y" ? true : false,
            HorizontalContentAlignment = HorizontalAlignment.Center
        };
        _ = CouponGrid.Columns.Add(dg);

        dg = new DGridColumn(DGridColumnType.CheckBox, CouponGrid)
        {
            Header = "S",
            ToolTip = "Serial Numbered",
            Footer = "",
            FieldName = "SERIES",
            GetBool = (string s) =>
            s is null ? false : s == "Y" ? true : false,
            HorizontalContentAlignment = HorizontalAlignment.Center
        };
        _ = CouponGrid.Columns.Add(dg);

        // Both date columns use the global date format so they match dates elsewhere in the
        // program.
        dg = new DGridColumn(DGridColumnType.TextBox, CouponGrid)
        {
            DataType = DGridDataType.DateTime,
            Header = "From",
            ToolTip = "",
            Footer = "",
            FieldName = "BEGINDATE",
            FormatString = Settings.Global.DateFormatString
        };
        _ = CouponGrid.Columns.Add(dg);

        dg = new DGridColumn(DGridColumnType.TextBox, CouponGrid)
        {
            DataType = DGridDataType.DateTime,
            Header = "To",
            ToolTip = "",
            Footer = "",
            FieldName = "ENDDATE",
            FormatString = Settings.Global.DateFormatString
        };
        _ = CouponGrid.Columns.Add(dg);

        // F2 shows two decimals, for example 12.5 appears as 12.50.
        dg = new DGridColumn(DGridColumnType.TextBox, CouponGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Percent",
            Footer = "",
            ToolTip = "Discount in %",
            FieldName = "DPERCENT",
            FormatString = "F2",
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        _ = CouponGrid.Columns.Add(dg);

        dg = new DGridColumn(DGridColumnType.TextBox, CouponGrid)
        {
            DataType = DGridDataType.Decimal,
            Header = "Discount",
            Footer = "",
            ToolTip = "Discount in Amount",
            FieldName = "DISCOUNT",
            FormatString = Settings.Global.NumberFormat,
            CoerceDecimal = Utility.CoerceDecimal,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        _ = CouponGrid.Columns.Add(dg);

        // Account has no stored column of its own. Its value comes from the SQL expression in
        // Function, aliased to ANAME so it matches FieldName.
        dg = new DGridColumn(DGridColumnType.TextBox, CouponGrid)
        {
            DataType = DGridDataType.String,
            Header = "Account",
            Footer = "",
            FieldName = "ANAME",
            Function = "ONEX.GETACCOUNT(ACCOUNT) AS ANAME"
        };
        _ = CouponGrid.Columns.Add(dg);

        dg = new DGridColumn(DGridColumnType.TextBox, CouponGrid)
        {
            DataType = DGridDataType.String,
            Header = "Description",
            Footer = "",
            FieldName = "DESCRIPTION",
            FillGrid = true
        };
        _ = CouponGrid.Columns.Add(dg);

        // The hidden ID column is the primary key. Edit_Click reads it from the current row, and
        // RepositionNew is given a new coupon's ID as text.
        dg = new DGridColumn(DGridColumnType.TextBox, CouponGrid)
        {
            DataType = DGridDataType.Integer,
            Header = "ID",
            Footer = "",
            FieldName = "ID",
            IsPrimaryKey = true,
            Hidden = true,
            HorizontalContentAlignment = HorizontalAlignment.Right
        };
        _ = CouponGrid.Columns.Add(dg);

        // Every column is added before the browse source is set and the grid started. SetFilter
        // then applies the first where clause.
        CouponGrid.BrowseData = new(CouponGrid, ConnectionString.Database, "ONEX.COUPON", null, null);
        CouponGrid.Start();
        SetFilter();
    }

    public void SetFilter()
    {
        // Builds the where clause, for example Location 3 with In Use ticked gives "LOCATION = 3
        // AND ACTIVE = 'Y'" and cleared gives ACTIVE = 'N'. An indeterminate box (null) drops the
        // ACTIVE part, so both active and inactive coupons show.
        string WS = "";
        WS = "LOCATION = " + Location;
        WS += InUse.IsChecked.HasValue ? (" AND ACTIVE = '" + (InUse.IsChecked.Value ? "Y" : "N") + "'") : "";

        // The clause is registered under the same key "FILTER" on every call, and Reset is called
        // after it.
        CouponGrid.AddWhere("FILTER", WS);
        CouponGrid.Reset();
        PushFocus();
    }

    private void New_Click(object sender, RoutedEventArgs e)
    {
        if (this.IsValid())
        {
            try
            {
                // Id 0 marks the save as an insert. Save_Click reads the same value to choose
                // between RepositionNew and RepositionRefresh.
                Id = 0;
                // The caption names the location when Location is above 0 and shows "( All
                // Locations )" for 0.
                TCaption.Text = "New Coupon " + (Location > 0 ? ("( " + LocationName.Text + " )") : "( All Locations )");
                ResetControls();
                MoveToMode();
            }
            catch (Exception ex)
            {
                _ = ex.ShowError(Title);
            }
        }
        else
        {
            PushFocus();
        }
    }

    private void Edit_Click(object sender, RoutedEventArgs e)
    {
        // Editing needs a current row, because the key is read from it.
        if (this.IsValid() && CouponGrid.HasRows())
        {
            try
            {
                // Cleared first so that a failed read of the row leaves no key from an earlier
                // edit behind.
                Id = 0;
                FieldValue Row = CouponGrid.GetCurrentFieldValue("ID");
                if (Row.Present)
                {
                    // GetData loads the row and opens the panel itself. If it fails, the main grid
                    // stays in use.
                    Id = (int)Row.Value;
                    TCaption.Text = "Edit Coupon " + (Location > 0 ? ("( " + LocationName.Text + " )") : "( All Locations )");
                    ResetControls();
                    GetData();
                }
                else
                {
                    throw new DorlenoException(ErrorStrings.DataReadError);
                }
            }
            catch (Exception ex)
            {
                _ = ex.ShowError(Title);
            }
        }
        else
        {
            PushFocus();
        }
    }

    private void ResetControls()
    {
        // New-coupon defaults: active, not serial numbered, zero amounts, discount as an amount
        // rather than a percent, and no account.
        Number.Text = "";
        this.Series.IsChecked = false;
        Active.IsChecked = true;

        BeginDate.OriginalDate = DateExtension.GetJustDate(DateTime.Now);
        // The end date copies the begin date, today with the time removed, so the default period
        // is one day and passes Save_Click's begin-not-after-end check.
        EndDate.OriginalDate = BeginDate.OriginalDate.Value;
        MinAmount.OriginalAmount = 0.0M;
        Discount.OriginalAmount = 0.0M;
        Percent.IsChecked = false;
        Account.ResetData();
        Description.Text = "";
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        ReturnToMain();
    }

    private void ReturnToMain()
    {
        Id = 0;
        ResetControls();
        // Enables the grid again and hides the panel, reversing MoveToMode.
        MainGrid.IsEnabled = true;
        NEBorder.IsEnabled = false;
        NEBorder.Visibility = Visibility.Hidden;
    }

    private void MoveToMode()
    {
        // Disabling MainGrid keeps the grid and its buttons out of use while the panel is open.
        // Focus goes to Number, the first field.
        MainGrid.IsEnabled = false;
        NEBorder.IsEnabled = true;
        NEBorder.Visibility = Visibility.Visible;
        _ = Number.Focus();
    }

    private void Save_Click(object sender, RoutedEventArgs e)
    {
        // OK and NID are set only after the procedure completes, and the grid handling after the
        // finally block depends on them.
        bool OK = false;
        int NID = 0;
        SqlConnection Conn = null;
        try
        {
            StartWait();

            string NumberS = Number.Text.GetValidatedSQLText().Trim();
            // Number must not be empty once trimmed. Description, below, may be empty.
            if (string.IsNullOrEmpty(NumberS))
            {
                throw new DorlenoException("Number is empty !");
            }

            string DescpS = Description.Text.GetValidatedSQLText().Trim();

            // Both dates are required, and equal dates pass, so a coupon may run for one day. A
            // begin date after the end date is rejected.
            if (BeginDate.Date is null || EndDate.Date is null || BeginDate.Date.Value > EndDate.Date.Value)
            {
                throw new DorlenoException("Invalid period !");
            }

            // The discount must be above zero whether it is an amount or a percent. The minimum
            // amount is not checked.
            if (Discount.Amount <= 0.0M)
            {
                throw new DorlenoException("Invalid discount !");
            }

            if (Account.ID == 0)
            {
                throw new DorlenoException("Account is not selected !");
            }

            // The connection opens only after every check has passed. The finally block hands Conn
            // to CloseConnection on every path, including when it is still null.
            Conn = ConnectionString.GetConnection();

            SqlCommand SqlComm = new("EXEC ONEX.NEWEDITCOUPON @OPERATOR, @SESSION, @ID, @LOCATION, @NUMBER, @ACCOUNT, @ACTIVE, @SERIES, @BDATE, @EDATE, @AMOUNT, @DISCOUNT, @PERCENT, @DESCRIPTION, @NID OUTPUT; ", Conn);

            _ = SqlComm.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
            _ = SqlComm.Parameters.AddWithValue("@SESSION", Settings.Session);
            // Id 0 asks the procedure for a new coupon; any other value names the coupon to
            // update.
            _ = SqlComm.Parameters.AddWithValue("@ID", Id);
            _ = SqlComm.Parameters.AddWithValue("@LOCATION", Location);
            _ = SqlComm.Parameters.AddWithValue("@NUMBER", NumberS);
            _ = SqlComm.Parameters.AddWithValue("@ACCOUNT", Account.ID);
            _ = SqlComm.Parameters.AddWithValue("@ACTIVE", Active.IsChecked.Value ? "Y" : "N");
            _ = SqlComm.Parameters.AddWithValue("@SERIES", this.Series.IsChecked.Value ? "Y" : "N");
            // Only the date part of each date is sent.
            _ = SqlComm.Parameters.AddWithValue("@BDATE", (BeginDate.Date.Value).GetJustDate());
            _ = SqlComm.Parameters.AddWithValue("@EDATE", (EndDate.Date.Value).GetJustDate());
            _ = SqlComm.Parameters.AddWithValue("@AMOUNT", MinAmount.Amount);

            // The single Discount box goes to exactly one of @DISCOUNT and @PERCENT, and the other
            // gets 0. For example, 10 with Percent ticked sends @DISCOUNT 0 and @PERCENT 10;
            // GetData reverses this by testing DISCOUNT > 0.
            if (Percent.IsChecked == false)
            {
                _ = SqlComm.Parameters.AddWithValue("@DISCOUNT", Discount.Amount);
                _ = SqlComm.Parameters.AddWithValue("@PERCENT", 0);
            }
            else
            {
                _ = SqlComm.Parameters.AddWithValue("@DISCOUNT", 0);
                _ = SqlComm.Parameters.AddWithValue("@PERCENT", Discount.Amount);
            }

            _ = SqlComm.Parameters.AddWithValue("@DESCRIPTION", DescpS);

            // After ExecuteNonQuery, the output parameter holds the key the procedure returns. It
            // is used only to find a new row in the grid.
            _ = SqlComm.Parameters.Add("@NID", SqlDbType.Int);
            SqlComm.Parameters["@NID"].Direction = ParameterDirection.Output;

            _ = SqlComm.ExecuteNonQuery();

            NID = (int)SqlComm.Parameters["@NID"].Value;

            OK = true;
        }
        catch (Exception ex)
        {
            _ = ex.ShowError(Title);
        }
        finally
        {
            _ = ConnectionString.CloseConnection(Conn);
            StopWait();
        }
        if (OK)
        {
            // This has to be read before ReturnToMain, which resets Id to 0 and would make every
            // save look like a new coupon.
            bool NewRec = Id == 0;
            ReturnToMain();
            if (NewRec)
            {
                // A new coupon is found by its returned ID; an edited one just refreshes in place.
                CouponGrid.RepositionNew(NID.ToString());
            }
            else
            {
                CouponGrid.RepositionRefresh();
            }

            PushFocus();
            return;
        }
        // On failure the panel stays open with the user's input intact, and focus goes back to
        // Number.
        _ = Number.Focus();
    }

    public void GetData()
    {
        bool OK = false;
        SqlConnection Conn = null;
        try
        {
            Conn = ConnectionString.GetConnection();
            // Exactly one row is expected for Id. Any other count raises an error and the panel is
            // not opened.
            SqlCommand SqlComm = new("SELECT * FROM ONEX.COUPON WHERE ID = " + Id + ";", Conn);
            DataSet DSet = new();
            SqlDataAdapter SqlComd = new(SqlComm);
            _ = SqlComd.Fill(DSet, "T");
            DataTable DTable = DSet.Tables["T"];
            if (DTable.Rows.Count == 1)
            {
                Number.Text = (string)DTable.Rows[0]["NUMBER"];
                Active.IsChecked = (string)DTable.Rows[0]["ACTIVE"] == "Y" ? true : false;
                this.Series.IsChecked = (string)DTable.Rows[0]["SERIES"] == "Y" ? true : false;
                BeginDate.OriginalDate = (DateTime)DTable.Rows[0]["BEGINDATE"];
                EndDate.OriginalDate = (DateTime)DTable.Rows[0]["ENDDATE"];
                MinAmount.OriginalAmount = (decimal)DTable.Rows[0]["MINAMOUNT"];

                // A stored DISCOUNT above 0 marks an amount coupon. Otherwise DPERCENT is shown
                // and Percent is ticked, for example DISCOUNT 0 and DPERCENT 15 show 15 with
                // Percent ticked. ResetControls has already cleared Percent for the amount case.
                if ((decimal)DTable.Rows[0]["DISCOUNT"] > 0)
                {
                    Discount.OriginalAmount = (decimal)DTable.Rows[0]["DISCOUNT"];
                }
                else
                {
                    Discount.OriginalAmount = (decimal)DTable.Rows[0]["DPERCENT"];
                    Percent.IsChecked = true;
                }

                // The account key is set before ReadData so the control can load that account's
                // details.
                Account.ID = (int)DTable.Rows[0]["ACCOUNT"];
                Account.ReadData();
                Description.Text = (string)DTable.Rows[0]["DESCRIPTION"];
                // The panel opens only after every field has loaded. An error before this point
                // leaves the user on the grid.
                MoveToMode();
                OK = true;
            }
            else
            {
                throw new DorlenoException("Selected Coupon\nis not available now !");
            }
        }
        catch (Exception ex)
        {
            this.Invalidate();
            _ = ex.ShowError(Title);
        }
        finally
        {
            _ = ConnectionString.CloseConnection(Conn);
        }
        // After a failed load, focus returns to the grid.
        if (!OK)
        {
            PushFocus();
        }
    }

    private void Use_Click(object sender, RoutedEventArgs e)
    {
        if (Started)
        {
            // Runs on each in-use box change once the window has loaded.
            SetFilter();
        }
    }
    #endregion
}
