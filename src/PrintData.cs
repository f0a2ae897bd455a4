/*
 * Holds the tables and field list a document print is built from. It turns each control's stored
 * settings into the text that gets printed, and defines the column layout and default rows of the
 * control, text-field and document tables. ControlData.ReadData and ReadTextField read one table
 * row into typed fields. GetPrintFieldValue then takes that ControlData and matches its Name
 * against Fields. It loads the matching PrintField from the current body line, a property value or
 * the Accounts rows, and lets PrintField.GetValue format the result. Fields and Accounts must be
 * assigned before these lookups run, and every flag column stores "Y" or "N" strings.
 */
using System;
using System.Data;

using System.Windows;
using System.Windows.Media;
using static Dorleno.Settings;

namespace Dorleno
{
    public class PrintData
    {
        /// <summary>
        /// Searched by exact name in GetPrintField; if the list is still null when a lookup runs,
        /// the foreach throws a NullReferenceException.
        /// </summary>
        public System.Collections.Generic.List<PrintField> Fields;
        /// <summary>
        /// IsOffset reads HEADERSTART and FOOTEREND from the first row of this table.
        /// </summary>
        public DataTable Controls;
        public DataTable Lines;
        /// <summary>
        /// Read by the four account lookups, which cast ACCOUNTCODE or ORDER to string on every row
        /// they pass, so a DBNull in those columns throws InvalidCastException before a match is
        /// found.
        /// </summary>
        public DataTable Accounts;
        public ControlData ControlData;
        public DataTable TextFields;
        public DataTable Document;
        /// <summary>
        /// Linear scan with case-sensitive string equality; with duplicate names the first one in
        /// the list wins, and null means no match.
        /// </summary>
        public PrintField GetPrintField(string name)
        {
            foreach (PrintField c in Fields)
            {
                if (c.Name == name)
                    return c;
            }
            return null;
        }

        /// <summary>
        /// Compares names case-insensitively by uppercasing both sides, so "Qty" matches a column
        /// "QTY". It never returns false: a missing column throws DorlenoException carrying the
        /// uppercased name.
        /// </summary>
        public bool CheckValidColumn(DataRow R, string FieldName)
        {
            bool B = false;
            FieldName = FieldName.ToUpper();
            foreach (DataColumn C in R.Table.Columns)
            {
                if (C.ColumnName.ToUpper() == FieldName)
                {
                    B = true;
                    break;
                }
            }
            if (!B)
            {
                throw new DorlenoException(FieldName + "\nInvalid Field Name !");
            }
            return B;
        }

        /// <summary>
        /// Print-code controls skip every lookup and return "". Any other control must match a
        /// PrintField by name or DorlenoException is thrown. The field's value is rebuilt from the
        /// line row, a property or the accounts before PrintField.GetValue formats it.
        /// </summary>
        public string GetPrintFieldValue(ControlData controlData, DataRow lineRow = null)
        {
            string S = "";
            string N = controlData.Name;
            if (!controlData.IsPrintCode)
            {
                PrintField F = GetPrintField(N);
                if (F != null)
                {
                    // Set first from the field, but the "Property" branch below overrides it.
                    controlData.DrawCheckBox = F.IsCheckBox;
                    // Only body fields are reloaded per line; header and footer fields keep their
                    // current value unless one of the named cases below reloads them.
                    if (F.PagePart == PrintPagePart.Body)
                    {
                        // ResetData runs before any load, so when lineRow is null or the cell is
                        // DBNull the field holds what ResetData leaves, not the value written for
                        // the previous line.
                        F.ResetData();
                        if (lineRow != null)
                        {
                            // CheckValidColumn throws rather than returning false, so a body field
                            // with no matching column in the line row stops the print.
                            if (CheckValidColumn(lineRow, F.Name))
                            {
                                if (lineRow[F.Name] != DBNull.Value)
                                {
                                    // Direct casts require the column's stored type to match
                                    // FieldType exactly; for example, an Integer field over a long
                                    // column throws InvalidCastException. A FieldType not listed
                                    // leaves the field as reset.
                                    switch (F.FieldType)
                                    {
                                        case PrintFieldType.String:
                                            F.StringValue = (string)lineRow[F.Name];
                                            break;
                                        case PrintFieldType.Integer:
                                            F.IntegerValue = (int)lineRow[F.Name];
                                            break;
                                        case PrintFieldType.Decimal:
                                            F.DecimalValue = (decimal)lineRow[F.Name];
                                            break;
                                        case PrintFieldType.Date:
                                            F.DateValue = (DateTime)lineRow[F.Name];
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    // The named cases run after the body load and reset again, so they override
                    // any line value. A "Property" field takes the value keyed by the control's
                    // PropertyName. It shows a check box only when that value is non-empty and the
                    // property item is of CheckBox type.
                    if (F.Name == "Property")
                    {
                        F.ResetData();
                        F.StringValue = PropertyListItem.GetValue(controlData.PropertyName);
                        controlData.DrawCheckBox = false;
                        if (!string.IsNullOrEmpty(F.StringValue))
                        {
                            PropertyListItem pL = PropertyListItem.GetPropertyListItem(controlData.PropertyName);
                            if (pL != null)
                            {
                                if (pL.EntityPropertyType == EntityPropertyType.CheckBox)
                                {
                                    controlData.DrawCheckBox = true;
                                }
                            }
                        }
                    }
                    // The amount comes from the Accounts row whose ACCOUNTCODE equals the
                    // control's AccountCode, or null when no row matches.
                    if (F.Name == "AccountAmount")
                    {
                        F.ResetData();
                        F.DecimalValue = GetAccountAmountByCode(controlData.AccountCode);
                    }
                    // The text after the prefix is the ORDER key. "NonPartyAccountName_" is 20
                    // characters long, so "NonPartyAccountName_2" looks up ORDER "2". IndexOf
                    // returning 0 means the name starts with the prefix.
                    string Prefix = "NonPartyAccountName_";
                    if (F.Name.IndexOf(Prefix) == 0)
                    {
                        F.ResetData();
                        F.StringValue = GetAccountNameByOrder(F.Name.Substring(Prefix.Length));
                    }
                    // This prefix is 22 characters long, so "NonPartyAccountAmount_3" reads the
                    // AMOUNT of the row whose ORDER is "3".
                    Prefix = "NonPartyAccountAmount_";
                    if (F.Name.IndexOf(Prefix) == 0)
                    {
                        F.ResetData();
                        F.DecimalValue = GetAccountAmountByOrder(F.Name.Substring(Prefix.Length));
                    }
                    // PrintField.GetValue turns whichever typed value was loaded into the printed
                    // string, using the control's settings.
                    S = F.GetValue(controlData);
                }
                else
                {
                    throw new DorlenoException(N + "\nInvalid Field Name !");
                }
            }
            return S;
        }

        /// <summary>
        /// The property list is tried first. Only when it gives null or empty does this fall back
        /// to the trimmed StringValue of the field with the same name, so numeric and date fields
        /// never supply a value here. When neither source has text, the property result is returned
        /// unchanged.
        /// </summary>
        public string GetPrintFieldValue(string Name)
        {
            string S = PropertyListItem.GetValue(Name);
            if (string.IsNullOrEmpty(S))
            {
                PrintField F = GetPrintField(Name);
                if (F != null)
                {
                    if (!string.IsNullOrEmpty(F.StringValue))
                    {
                        S = F.StringValue.Trim();
                    }
                }
            }
            return S;
        }

        /// <summary>
        /// Returns the name from the first row whose code matches, or "" when none does.
        /// </summary>
        public string GetAccountNameByCode(string Code)
        {
            foreach (DataRow R in Accounts.Rows)
            {
                if ((string)R["ACCOUNTCODE"] == Code)
                {
                    return (string)R["ACCOUNTNAME"];
                }
            }
            return "";
        }
        /// <summary>
        /// Null rather than zero when no code matches, so callers can tell a missing account from a
        /// zero amount; the cast requires AMOUNT to hold a non-null decimal.
        /// </summary>
        public decimal? GetAccountAmountByCode(string Code)
        {
            foreach (DataRow R in Accounts.Rows)
            {
                if ((string)R["ACCOUNTCODE"] == Code)
                {
                    return (decimal)R["AMOUNT"];
                }
            }
            return null;
        }

        /// <summary>
        /// ORDER is compared as text, so "2" and "02" are different keys; "" means no row matched.
        /// </summary>
        public string GetAccountNameByOrder(string Order)
        {
            foreach (DataRow R in Accounts.Rows)
            {
                if ((string)R["ORDER"] == Order)
                {
                    return (string)R["ACCOUNTNAME"];
                }
            }
            return "";
        }
        /// <summary>
        /// Same text match on ORDER as the name lookup; null when no row matches, and a matching
        /// row's AMOUNT must be a decimal.
        /// </summary>
        public decimal? GetAccountAmountByOrder(string Order)
        {
            foreach (DataRow R in Accounts.Rows)
            {
                if ((string)R["ORDER"] == Order)
                {
                    return (decimal)R["AMOUNT"];
                }
            }
            return null;
        }
        /// <summary>
        /// Builds the GRAPHICALCONTROLS schema that ControlData.ReadData reads. Each column type
        /// here has to match the cast ReadData applies, for example double for LEFT and int for
        /// DECIMALS.
        /// </summary>
        public static DataTable GetControlTable()
        {
            DataTable T = new DataTable
            {
                TableName = "GRAPHICALCONTROLS"
            };
            DataColumn C;
            C = new DataColumn("TYPE", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("PART", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("NAME", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("PROPERTYNAME", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("ACCOUNTCODE", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("FORMATSTRING", typeof(string));
            T.Columns.Add(C);
            // Flag columns such as NONZERO, MULTILINE, BOLD and ITALIC are strings; ReadData
            // treats only "Y" as true.
            C = new DataColumn("NONZERO", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("DECIMALS", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("MULTILINE", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("TEXT", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("PICTURE", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("DESCRIPTION", typeof(string));
            T.Columns.Add(C);
            // Position and size are doubles and are cast straight to the double fields of
            // ControlData.
            C = new DataColumn("LEFT", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("TOP", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("WIDTH", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("HEIGHT", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("HALIGNMENT", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("VALIGNMENT", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("FONTNAME", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("FONTSIZE", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("BOLD", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("ITALIC", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("FOREGROUND", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("BACKGROUND", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("ANGLE", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("PAGES", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("THICKNESS", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("STARTPOINT", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("ENDPOINT", typeof(string));
            T.Columns.Add(C);
            // The eight coordinate columns map one-to-one onto ControlData fields with the same
            // names.
            C = new DataColumn("HXA", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("HXB", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("HYA", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("HYB", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("FXA", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("FXB", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("FYA", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("FYB", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("OPACITY", typeof(double));
            T.Columns.Add(C);
            // Page layout values are stored on every control row; IsOffset reads them only from
            // the first row.
            C = new DataColumn("HEADER", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("ROWHEIGHT", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("FOOTER", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("LEFTMARGIN", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("TOPMARGIN", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("RIGHTMARGIN", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("BOTTOMMARGIN", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("DELTAX", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("DELTAY", typeof(double));
            T.Columns.Add(C);
            // IsOffset and ReadData check for HEADERSTART before reading these three columns, so
            // tables built without them still load.
            C = new DataColumn("HEADERSTART", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("FOOTEREND", typeof(double));
            T.Columns.Add(C);
            C = new DataColumn("FULLFIRSTPAGE", typeof(string));
            T.Columns.Add(C);
            return T;

        }
        /// <summary>
        /// Fills every column so ReadData's casts never meet DBNull, then adds the row to T before
        /// returning it for the caller to edit. Integer literals such as 0 are stored converted to
        /// the double columns' type, which is what lets ReadData cast them back with (double).
        /// </summary>
        public static DataRow AddControlTableRow(DataTable T)
        {
            DataRow R = T.NewRow();
            R["TYPE"] = "T";
            R["PART"] = "H";
            R["NAME"] = "";
            R["PROPERTYNAME"] = "";
            R["ACCOUNTCODE"] = "";
            R["FORMATSTRING"] = "";
            R["NONZERO"] = "N";
            // The default decimal count comes from Global.Decimals at the moment the row is
            // created.
            R["DECIMALS"] = Global.Decimals;
            R["MULTILINE"] = "N";
            R["TEXT"] = "";
            R["PICTURE"] = "";
            R["DESCRIPTION"] = "";
            R["LEFT"] = 0;
            R["TOP"] = 0;
            R["WIDTH"] = 0;
            R["HEIGHT"] = 0;
            R["HALIGNMENT"] = "L";
            R["VALIGNMENT"] = "T";
            // The font name and the colour names must be parseable later, by FontFamily and
            // ColorConverter in ReadData.
            R["FONTNAME"] = "Arial";
            R["FONTSIZE"] = 12;
            R["BOLD"] = "N";
            R["ITALIC"] = "N";
            R["FOREGROUND"] = "Black";
            R["BACKGROUND"] = "Transparent";
            R["ANGLE"] = 0;
            R["PAGES"] = "FML";
            R["THICKNESS"] = 0;
            R["STARTPOINT"] = "H";
            R["ENDPOINT"] = "H";
            R["HXA"] = 0;
            R["HXB"] = 0;
            R["HYA"] = 0;
            R["HYB"] = 0;
            R["FXA"] = 0;
            R["FXB"] = 0;
            R["FYA"] = 0;
            R["FYB"] = 0;
            R["OPACITY"] = 1;
            R["HEADER"] = 0;
            R["ROWHEIGHT"] = 0;
            R["FOOTER"] = 0;
            R["LEFTMARGIN"] = 0;
            R["TOPMARGIN"] = 0;
            R["RIGHTMARGIN"] = 0;
            R["BOTTOMMARGIN"] = 0;
            R["DELTAY"] = 0;
            R["DELTAX"] = 0;
            R["HEADERSTART"] = 0;
            R["FOOTEREND"] = 0;
            R["FULLFIRSTPAGE"] = "Y";
            T.Rows.Add(R);
            return R;
        }

        /// <summary>
        /// True only when Controls has a row, the table has a HEADERSTART column, and the first
        /// row's HEADERSTART or FOOTEREND is above zero. For example, HEADERSTART 0 with FOOTEREND
        /// 5 gives true. FOOTEREND is assumed present whenever HEADERSTART is.
        /// </summary>
        public bool IsOffset
        {
            get
            {
                if (Controls != null && Controls.Rows.Count > 0)
                {
                    if (Controls.Columns.Contains("HEADERSTART"))
                    {
                        if ((double)Controls.Rows[0]["HEADERSTART"] > 0d || (double)Controls.Rows[0]["FOOTEREND"] > 0d)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Builds the FIELDSTABLE schema that ControlData.ReadTextField reads, with column types
        /// matching its casts.
        /// </summary>
        public static DataTable GetTextFieldTable()
        {
            DataTable T = new DataTable
            {
                TableName = "FIELDSTABLE"
            };
            DataColumn C;
            C = new DataColumn("NUMBER", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("PART", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("NAME", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("PROPERTYNAME", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("ACCOUNTCODE", typeof(string));
            T.Columns.Add(C);
            // Width and start position are ints, unlike the double geometry of graphical controls.
            C = new DataColumn("FIELDWIDTH", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("START", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("DECIMALS", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("FORMATSTRING", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("NONZERO", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("HALIGNMENT", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("PAGES", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("PRINTCODE", typeof(string));
            T.Columns.Add(C);
            return T;
        }
        /// <summary>
        /// Default text-field row: START 1, PRINTCODE "N" so the field is looked up by name, and
        /// DECIMALS from Global.Decimals; the row is already added to T.
        /// </summary>
        public static DataRow AddTextFieldTableRow(DataTable T)
        {
            DataRow R = T.NewRow();
            R["NUMBER"] = 0;
            R["PART"] = "H";
            R["NAME"] = "";
            R["PROPERTYNAME"] = "";
            R["ACCOUNTCODE"] = "";
            R["FIELDWIDTH"] = 0;
            R["START"] = 1;
            R["DECIMALS"] = Global.Decimals;
            R["FORMATSTRING"] = "";
            R["NONZERO"] = "N";
            R["HALIGNMENT"] = "L";
            R["PAGES"] = "FML";
            R["PRINTCODE"] = "N";
            T.Rows.Add(R);
            return R;
        }
        /// <summary>
        /// Builds the LINESTABLE schema with four columns, the only int column being ROWS.
        /// </summary>
        public static DataTable GetDocumentTable()
        {
            DataTable T = new DataTable
            {
                TableName = "LINESTABLE"
            };
            DataColumn C;
            C = new DataColumn("LINE", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("BODY", typeof(string));
            T.Columns.Add(C);
            C = new DataColumn("ROWS", typeof(int));
            T.Columns.Add(C);
            C = new DataColumn("PAGEBREAK", typeof(string));
            T.Columns.Add(C);
            return T;
        }
        /// <summary>
        /// Default document row: BODY "N", zero ROWS and PAGEBREAK "Y"; it is added to T before it
        /// is returned.
        /// </summary>
        public static DataRow AddDocumentTableRow(DataTable T)
        {
            DataRow R = T.NewRow();
            R["LINE"] = "";
            R["BODY"] = "N";
            R["ROWS"] = 0;
            R["PAGEBREAK"] = "Y";
            T.Rows.Add(R);
            return R;
        }

        /// <summary>
        /// Any code not listed, including "T", "" and null, maps to Text, so an unknown code such
        /// as "X" reads back as "T" through GetPrintControlTypeString.
        /// </summary>
        public static PrintControlType GetPrintControlType(string T)
        {
            switch (T)
            {
                case "F":
                    return PrintControlType.Field;
                case "I":
                    return PrintControlType.Image;
                case "L":
                    return PrintControlType.Line;
                case "R":
                    return PrintControlType.Rectangle;
                case "W":
                    return PrintControlType.Watermark;
                default:
                    return PrintControlType.Text;
            }
        }

        /// <summary>
        /// Inverse of GetPrintControlType; Text and any other enum value give "T".
        /// </summary>
        public static string GetPrintControlTypeString(PrintControlType printControlType)
        {
            switch (printControlType)
            {
                case PrintControlType.Field:
                    return "F";
                case PrintControlType.Image:
                    return "I";
                case PrintControlType.Line:
                    return "L";
                case PrintControlType.Rectangle:
                    return "R";
                case PrintControlType.Watermark:
                    return "W";
                default:
                    return "T";
            }
        }
    }
    /// <summary>
    /// One control's settings, filled either by ReadData from a graphical-control row or by
    /// ReadTextField from a text-field row; IsTextField records which reader filled it.
    /// </summary>
    public class ControlData : object
    {
        /// <summary>
        /// Set by GetPrintFieldValue while the value is resolved, not read from any table.
        /// </summary>
        public bool DrawCheckBox;
        public bool IsTextField; // Otherwise it is graphical
        public PrintControlType Type;
        public PrintPagePart Part;
        public int Number;
        public string Name;
        public string PropertyName;
        public string AccountCode;
        public int FieldWidth;
        public int Start;
        public string FormatString;
        public bool NonZero;
        public int Decimals;
        public bool MultiLine;
        public string Text;
        public string Picture;
        public double Left;
        public double Top;
        public double Width;
        public double Height;
        public HorizontalAlignment HorizontalAlignment;
        public VerticalAlignment VerticalAlignment;
        public FontFamily FontFamily;
        public double FontSize;
        public bool IsBold;
        public bool IsItalic;
        public Brush Foreground;
        public Brush Background;
        public double Angle;
        public string Pages;
        /// <summary>
        /// When true, GetPrintFieldValue returns "" without matching any PrintField.
        /// </summary>
        public bool IsPrintCode;
        public double Thickness;
        public string StartPoint;
        public string EndPoint;
        public double HXA;
        public double HXB;
        public double HYA;
        public double HYB;
        public double FXA;
        public double FXB;
        public double FYA;
        public double FYB;
        public double Opacity;
        public double Header;
        public double RowHeight;
        public double Footer;
        public double LeftMargin;
        public double TopMargin;
        public double RightMargin;
        public double BottomMargin;
        public double DeltaX;
        public double DeltaY;
        public double HeaderStart;
        public double FooterEnd;
        public string FullFirstPage;

        /// <summary>
        /// Raw strings kept alongside the converted Brush and FontFamily values.
        /// </summary>
        public string Forecolor;
        public string Backcolor;
        public string FontName;

        /// <summary>
        /// Casts every column directly, so a DBNull or a type other than the GetControlTable schema
        /// throws. Codes outside the switches leave Part and the alignments at their current
        /// values.
        /// </summary>
        public void ReadData(DataRow R)
        {
            // The flags are cleared first, so a ControlData reused from a text-field read doesn't
            // keep IsPrintCode or IsTextField.
            IsPrintCode = false;
            IsTextField = false;
            DrawCheckBox = false;
            // The code goes through GraphicalField.GetPrintControlType, not the mapping in
            // PrintData.
            Type = GraphicalField.GetPrintControlType((string)R["TYPE"]);
            switch ((string)R["PART"])
            {
                case "H":
                    Part = PrintPagePart.Header;
                    break;
                case "B":
                    Part = PrintPagePart.Body;
                    break;
                case "F":
                    Part = PrintPagePart.Footer;
                    break;
            }
            Name = (string)R["NAME"];

            PropertyName = (string)R["PROPERTYNAME"];
            AccountCode = (string)R["ACCOUNTCODE"];
            FormatString = (string)R["FORMATSTRING"];
            if ((string)R["NONZERO"] == "Y")
            {
                NonZero = true;
            }
            else
            {
                NonZero = false;
            }
            Decimals = (int)R["DECIMALS"];
            if ((string)R["MULTILINE"] == "Y")
            {
                MultiLine = true;
            }
            else
            {
                MultiLine = false;
            }
            Text = (string)R["TEXT"];
            Picture = (string)R["PICTURE"];
            Left = (double)R["LEFT"];
            Top = (double)R["TOP"];
            Width = (double)R["WIDTH"];
            Height = (double)R["HEIGHT"];
            switch ((string)R["HALIGNMENT"])
            {
                case "L":
                    HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "R":
                    HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                case "C":
                    HorizontalAlignment = HorizontalAlignment.Center;
                    break;
            }
            switch ((string)R["VALIGNMENT"])
            {
                case "T":
                    VerticalAlignment = VerticalAlignment.Top;
                    break;
                case "B":
                    VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case "C":
                    VerticalAlignment = VerticalAlignment.Center;
                    break;
            }
            FontName = (string)R["FONTNAME"];
            Forecolor = (string)R["FOREGROUND"];
            Backcolor = (string)R["BACKGROUND"];
            // Builds the font family directly from the stored name.
            FontFamily = new FontFamily((string)R["FONTNAME"]);
            FontSize = (double)R["FONTSIZE"];
            if ((string)R["BOLD"] == "Y")
            {
                IsBold = true;
            }
            else
            {
                IsBold = false;
            }
            if ((string)R["ITALIC"] == "Y")
            {
                IsItalic = true;
            }
            else
            {
                IsItalic = false;
            }
            // ColorConverter accepts named colours and hex strings such as "#FF000000" and throws
            // for a string it can't parse; the result is cast to Color and wrapped in a solid
            // brush.
            Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString((string)R["FOREGROUND"]));
            Background = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString((string)R["BACKGROUND"]));
            Angle = (double)R["ANGLE"];
            Pages = (string)R["PAGES"];
            Thickness = (double)R["THICKNESS"];
            StartPoint = (string)R["STARTPOINT"];
            EndPoint = (string)R["ENDPOINT"];
            HXA = (double)R["HXA"];
            HXB = (double)R["HXB"];
            HYA = (double)R["HYA"];
            HYB = (double)R["HYB"];
            FXA = (double)R["FXA"];
            FXB = (double)R["FXB"];
            FYA = (double)R["FYA"];
            FYB = (double)R["FYB"];
            Opacity = (double)R["OPACITY"];
            Header = (double)R["HEADER"];
            RowHeight = (double)R["ROWHEIGHT"];
            Footer = (double)R["FOOTER"];
            LeftMargin = (double)R["LEFTMARGIN"];
            TopMargin = (double)R["TOPMARGIN"];
            RightMargin = (double)R["RIGHTMARGIN"];
            BottomMargin = (double)R["BOTTOMMARGIN"];
            // Reads the three page-offset columns only when the table has them; otherwise those
            // fields keep their current values.
            if (R.Table.Columns.Contains("HEADERSTART"))
            {
                HeaderStart = (double)R["HEADERSTART"];
                FooterEnd = (double)R["FOOTEREND"];
                FullFirstPage = (string)R["FULLFIRSTPAGE"];
            }
            DeltaX = (double)R["DELTAX"];
            DeltaY = (double)R["DELTAY"];
        }
        /// <summary>
        /// Fills only the text-field subset. IsTextField is set, while the graphical fields and
        /// DrawCheckBox are left as they were.
        /// </summary>
        public void ReadTextField(DataRow R)
        {
            IsTextField = true;
            Number = (int)R["NUMBER"];
            switch ((string)R["PART"])
            {
                case "H":
                    Part = PrintPagePart.Header;
                    break;
                case "B":
                    Part = PrintPagePart.Body;
                    break;
                case "F":
                    Part = PrintPagePart.Footer;
                    break;
            }
            Name = (string)R["NAME"];
            PropertyName = (string)R["PROPERTYNAME"];
            AccountCode = (string)R["ACCOUNTCODE"];
            // FIELDWIDTH and START are ints, as laid out by GetTextFieldTable.
            FieldWidth = (int)R["FIELDWIDTH"];
            Start = (int)R["START"];
            Decimals = (int)R["DECIMALS"];
            FormatString = (string)R["FORMATSTRING"];
            if ((string)R["NONZERO"] == "Y")
            {
                NonZero = true;
            }
            else
            {
                NonZero = false;
            }
            switch ((string)R["HALIGNMENT"])
            {
                case "L":
                    HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case "R":
                    HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                case "C":
                    HorizontalAlignment = HorizontalAlignment.Center;
                    break;
            }
            Pages = (string)R["PAGES"];
            // Only "Y" marks a print code; any other value makes GetPrintFieldValue look the field
            // up by name.
            if ((string)R["PRINTCODE"] == "Y")
            {
                IsPrintCode = true;
            }
            else
            {
                IsPrintCode = false;
            }
        }
    }
}
