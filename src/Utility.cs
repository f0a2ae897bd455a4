/*
 * Static helpers for a WPF program: keyboard key sets, number and date formatting driven by the
 * shared static Settings, screening of SQL text against a list of disallowed words, small database
 * lookups, hashing and Base64 conversion, a left-to-right calculator, splitting a date range into
 * periods, printing a visual, drawing a logo and downloading files. Nearly every result depends on
 * values already loaded into Settings (Global, Country, LCID, Operator, StartDate, EndDate), so
 * those must be set before these helpers are called. Each database helper opens a connection
 * through ConnectionString.GetConnection and closes it in a finally block. Most database, file and
 * image helpers catch their own exceptions, report them through ExceptionMessage.ShowError and
 * return a neutral value such as 0, "" or null. GetValidatedSQLText, ListFromString and
 * GetDateFromString throw to their caller instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Input;
using Microsoft.Data.SqlClient;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Net.Http;
using System.IO;
using Dorleno.Miscellaneous;
using System.Windows.Shapes;

namespace Dorleno
{
    public static class Utility
    {
        /// <summary>
        /// The 26 letter keys. IsAlphaNumericKey checks membership here and in NumberKeys.
        /// </summary>
        public static Key[] AlphaKeys = new Key[26] { Key.A, Key.B, Key.C, Key.D, Key.E, Key.F, Key.G, Key.H, Key.I,
            Key.J, Key.K, Key.L, Key.M, Key.N, Key.O, Key.P, Key.Q, Key.R, Key.S, Key.T, Key.U, Key.V, Key.W, Key.X, Key.Y, Key.Z};

        /// <summary>
        /// Digit keys from both the main keyboard row and the numeric keypad, ten each, so either
        /// source counts as a number key.
        /// </summary>
        public static Key[] NumberKeys = new Key[20] { Key.D0, Key.D1, Key.D2, Key.D3, Key.D4, Key.D5, Key.D6, Key.D7,
            Key.D8, Key.D9, Key.NumPad0, Key.NumPad1, Key.NumPad2, Key.NumPad3, Key.NumPad4, Key.NumPad5, Key.NumPad6,
            Key.NumPad7, Key.NumPad8, Key.NumPad9};

        public static Key[] EditKeys = new Key[6] { Key.Delete, Key.Insert, Key.Back, Key.OemMinus, Key.OemPeriod, Key.Oem2 };

        /// <summary>
        /// Escape is listed here and also in EnterEscapeKeys, so a caller testing both sets will
        /// match it twice.
        /// </summary>
        public static Key[] NavigationKeys = new Key[5] { Key.Left, Key.Up, Key.Right, Key.Down, Key.Escape };

        public static Key[] LockKeys = new Key[3] { Key.Capital, Key.Scroll, Key.NumLock };

        public static Key[] ShiftKeys = new Key[2] { Key.LeftShift, Key.RightShift };

        public static Key[] EnterEscapeKeys = new Key[2] { Key.Enter, Key.Escape };

        public static Key[] AltKeys = new Key[2] { Key.LeftAlt, Key.RightAlt };

        /// <summary>
        /// The characters GetAlphaNum keeps. Only lowercase letters are needed because GetAlphaNum
        /// lowercases its input before testing. '-', '_' and '.' also pass.
        /// </summary>
        public static string AlphaNumericCharacters = "abcdefghijklmnopqrstuvwxyz1234567890-_.";

        /// <summary>
        /// Words checked by GetValidatedSQLText, IsValidSQLText and CleanSQLText. Every entry
        /// except ";" ends in a space, so a match needs the word followed by a space: "select x"
        /// matches, but "selected" does not. ";" matches anywhere.
        /// </summary>
        public static List<string> InvalidStrings = new() { "insert ", "delete ", "update ", ";", "select ", "alter ", "drop ",
            "use ", "create ", "execute " };

        /// <summary>
        /// Truncates Amount toward zero to Settings.Global.Decimals places by scaling up, cutting
        /// off the fractional digits of the text form, and scaling back. With Decimals 2 and Amount
        /// 12.3456: Mult is 100, d is 1234.56, ds is "1234.560000", Loc is 4, and the result is
        /// 1234 / 100 = 12.34. For -12.3456 the same steps give -12.34.
        /// </summary>
        public static decimal TrimmedDecimals(decimal Amount)
        {
            // Math.Pow returns a double, so the power of ten is cast to int before it is used as a
            // decimal multiplier.
            var Mult = (int)Math.Pow(10, (double)Settings.Global.Decimals);
            decimal d = Amount * (decimal)Mult;
            // "F6" with the invariant culture always writes a '.' separator, so IndexOf below
            // finds it. The value is first rounded to six places, so a scaled value of
            // 1234.9999999 prints as "1235.000000" and yields 1235.
            string ds = d.ToString("F6", CultureInfo.InvariantCulture).Trim();
            int Loc = ds.IndexOf(".");
            return decimal.Parse(ds[..Loc], CultureInfo.InvariantCulture) / Mult;
        }

        /// <summary>
        /// Gives the date format pattern. The two month-only settings get fixed patterns; any other
        /// setting falls back to the selected country's own format.
        /// </summary>
        public static string GetDateFormatString()
        {
            string DateFormat = "";
            switch (Settings.Global.DateFormat)
            {
                case Dorleno.DateFormat.MonthYear:
                    DateFormat = "MM-yyyy";
                    break;
                case Dorleno.DateFormat.YearMonth:
                    DateFormat = "yyyy-MM";
                    break;
                default:
                    DateFormat = Settings.Country.DateFormat;
                    break;
            }
            return DateFormat;
        }

        /// <summary>
        /// Warns when the PDF output folder holds more PDF files than Settings.PDFLimit allows. It
        /// does nothing if the folder does not exist.
        /// </summary>
        public static void PDFLimit()
        {
            if (Directory.Exists(Settings.Global.PDFPath))
            {
                // GetFiles with a pattern and no search option looks only in the folder itself,
                // not in its subfolders.
                int n = Directory.GetFiles(Settings.Global.PDFPath, "*.pdf").Length;

                // The test is strictly greater than, so a folder holding exactly the limit gets no
                // warning.
                if (n > Settings.PDFLimit)
                {
                    string Path = "The number of PDF files in the folder\n" + Settings.Global.PDFPath +
                       "\nis now greater than the limit set (" + Settings.PDFLimit.ToString() +
                       ").\n\n Please take backup and then remove some of them\nto conserve disk space !";
                    AlertBox.MessageBoxEx(Path, n.ToString() + " PDF Files", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// Maps text to a same-length string of allowed characters after trimming and lowercasing.
        /// Each character outside AlphaNumericCharacters becomes '-'. For example, " Ab C!" trims
        /// to "Ab C!", lowercases to "ab c!" and returns "ab-c-". A null argument throws at Trim.
        /// </summary>
        public static string GetAlphaNum(string text)
        {
            text = text.Trim().ToLower();
            string l = "";
            for (int i = 0; i < text.Length; i++)
                l = l + (AlphaNumericCharacters.Contains(text[i]) ? text[i].ToString() : "-");
            return l;
        }

        /// <summary>
        /// The locale names GetLocalNumber recognises. For "as-IN", GetLocalNumber leaves digits
        /// unchanged.
        /// </summary>
        public static List<string> GetLCID()
        {
            return new List<string>() { "as-IN", "hi-IN", "ta-IN", "ar-QA", "ar-OM", "ar-KW", "ar-AE", "ar-SA" };
        }

        /// <summary>
        /// The names listed here match the case labels in GetEncoding. "ASCII" has no case of its
        /// own and is served by that method's default.
        /// </summary>
        public static List<string> GetEncodings()
        {
            return new List<string>() { "ASCII", "UTF8", "UTF7", "Unicode", "UTF32" };
        }

        /// <summary>
        /// Any string not matched below, including "ASCII", null or an unknown name, returns
        /// Encoding.ASCII.
        /// </summary>
        public static Encoding GetEncoding(string Code)
        {
            Encoding Encoding = Encoding.ASCII;
            switch (Code)
            {
                case "UTF8":
                    Encoding = Encoding.UTF8;
                    break;
                case "UTF7":
                    Encoding = Encoding.UTF7;
                    break;
                case "UTF32":
                    Encoding = Encoding.UTF32;
                    break;
                case "Unicode":
                    Encoding = Encoding.Unicode;
                    break;
            }
            return Encoding;
        }

        /// <summary>
        /// Rewrites the ASCII digits in English as the digits of the script chosen by
        /// Settings.LCID. Each digit k becomes the character with code i + k, where i is the offset
        /// chosen per locale below. Other characters are copied unchanged. With an ar-* locale, i
        /// is 1632, so "12.5" becomes the characters 1633, 1634, '.', 1637.
        /// </summary>
        public static string GetLocalNumber(string English)
        {
            int i = 0;
            switch (Settings.LCID)
            {
                case "as-IN":
                    break;
                case "hi-IN":
                    i = 2406;
                    break;
                case "ta-IN":
                    i = 3046;
                    break;
                case "ar-QA":
                case "ar-OM":
                case "ar-KW":
                case "ar-AE":
                case "ar-SA":
                    i = 1632;
                    break;
                default:
                    break;
            }
            string Local = English;
            // An offset of 0 (for "as-IN" or any locale not listed) returns the input unchanged.
            if (i > 0)
            {
                Local = "";
                for (int j = 0; j < English.Length; j++)
                {
                    // Each character is parsed alone. int.TryParse succeeds only for '0'–'9' here;
                    // a lone '-', '.' or space fails and is copied as it is.
                    if (int.TryParse(English.Substring(j, 1), out int k))
                        Local = Local + Convert.ToChar(i + k);
                    else
                        Local = Local + English.Substring(j, 1);
                }
            }
            return Local;
        }

        /// <summary>
        /// Returns the display label for an entity type. The State label comes from the
        /// configurable Settings.Global.StateType. An enum value not listed returns "".
        /// </summary>
        public static string GetEntityName(EntitySelectionBoxType entitySelectionBoxType)
        {
            string Name = "";
            switch (entitySelectionBoxType)
            {
                case EntitySelectionBoxType.Account:
                    Name = "Account";
                    break;
                case EntitySelectionBoxType.State:
                    Name = Settings.Global.StateType;
                    break;
                case EntitySelectionBoxType.Salesman:
                    Name = "Salesman";
                    break;
                case EntitySelectionBoxType.Route:
                    Name = "Route or Area";
                    break;
                case EntitySelectionBoxType.Goods:
                    Name = "Goods or Service";
                    break;
                case EntitySelectionBoxType.PointsCard:
                    Name = "Customer Card";
                    break;
                case EntitySelectionBoxType.People:
                    Name = "Customer";
                    break;
                case EntitySelectionBoxType.Batch:
                    Name = "Batch";
                    break;
                case EntitySelectionBoxType.Consultant:
                    Name = "Consultant";
                    break;
                case EntitySelectionBoxType.Budgets:
                    Name = "Budget or Estimate";
                    break;
                default:
                    break;
            }

            return Name;
        }

        /// <summary>
        /// Returns false only for 0 and the powers of ten from 1 up to 10,000,000. Every other
        /// value returns true, including negatives, fractions such as 0.1, values such as 12, and
        /// 100,000,000.
        /// </summary>
        public static bool IsDual(decimal Conversion)
        {
            if (Conversion == 0 || Conversion == 1 || Conversion == 10 || Conversion == 100 || Conversion == 1000 || Conversion == 10000 || Conversion == 100000 || Conversion == 1000000 || Conversion == 10000000)
                return false;

            return true;
        }

        /// <summary>
        /// Extension form: for a positive power of ten between 1 and 10,000,000, returns its
        /// base-10 exponent, so 100 gives 2 and 1 gives 0. Zero, negatives and every value IsDual
        /// accepts give 0.
        /// </summary>
        public static int GetDecimals(this decimal conversion)
        {
            if (!IsDual(conversion))
                if (conversion > 0)
                    return (int)Math.Log10(Convert.ToDouble(conversion));

            return 0;
        }

        /// <summary>
        /// The database-update warning takes precedence. When it is shown, the version check is
        /// skipped for this call.
        /// </summary>
        public static void UpdateNotice()
        {
            if (Settings.Global.UpdateRequired)
            {
                UpdateMessage();
                return;
            }

            // The version message appears whenever either the major or the minor number differs,
            // in either direction.
            if (Settings.ProductMajor != Settings.Major || Settings.ProductMinor != Settings.Minor)
                VersionMessage();
        }

        public static void UpdateMessage()
        {
            string Data = Settings.Product + " " + Settings.Global.Version + "\n" + "Database " + Settings.Global.DatabaseVersion + "\n\n";
            AlertBox.MessageBoxEx("P L E A S E   N O T E\n\n" + Data + "Update required. Please select\nMaintenance > Update Database\nbefore any other action.\n\nDo NOT ignore this message !!!", "Update", MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void VersionMessage()
        {
            string Data = Settings.Product + " " + Settings.Global.Version + "\n" + "Database " + Settings.Global.DatabaseVersion + "\n\n";
            // Asks for release Major.Minor.1 or later, built from Settings.Major and
            // Settings.Minor.
            AlertBox.MessageBoxEx(Data + "Please exit program and use " + Settings.Product + " " + Settings.Major.ToString() + "." + Settings.Minor.ToString() + ".1 or above.\n\nDo NOT ignore this message !!!", "Version", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Resets string columns to "" and decimal or int columns to 0 in the given row. Columns of
        /// any other type, such as DateTime or bool, keep their current value.
        /// </summary>
        public static void DataRowSetDefaults(DataRow R)
        {
            foreach (DataColumn col in R.Table.Columns)
            {
                if (col.DataType == typeof(string))
                    R[col.ColumnName] = "";

                // An int 0 is stored in a decimal column as well; DataRow converts it to the
                // column type.
                if (col.DataType == typeof(decimal) || col.DataType == typeof(int))
                    R[col.ColumnName] = 0;
            }
        }

        /// <summary>
        /// Splits text into lines at each '\r' and drops every '\n'. "a\r\nb" gives ["a", "b"], and
        /// "a\r\n\r\nb" gives ["a", "", "b"]: the second '\r' finds no pending characters and adds
        /// an empty line. A bare '\n' never splits, so "a\nb" gives ["ab"]. Null or empty input
        /// gives an empty list.
        /// </summary>
        public static List<string> GetLines(string Description)
        {
            List<string> Lines = new();
            if (!string.IsNullOrEmpty(Description))
            {
                // Trimming first removes leading and trailing line breaks, so they never produce
                // empty first or last lines.
                Description = Description.Trim();
                char[] Characters = Description.ToCharArray();
                string s = "";
                List<char> Chars = new();
                for (int i = 0; i < Characters.Length; i++)
                {
                    if (Characters[i] == '\r')
                    {
                        if (Chars.Count > 0)
                            s = new string(Chars.ToArray());
                        Lines.Add(s);
                        s = "";
                        Chars.Clear();
                    }

                    if (Characters[i] != '\r' && Characters[i] != '\n')
                        Chars.Add(Characters[i]);
                }
                // Adds the characters after the last '\r', which no '\r' closes.
                if (Chars.Count > 0)
                {
                    s = new string(Chars.ToArray());
                    Lines.Add(s);
                }
            }
            return Lines;
        }

        /// <summary>
        /// True for A–Z and for digits from either the main row or the keypad. Both arrays are
        /// searched linearly.
        /// </summary>
        public static bool IsAlphaNumericKey(Key K)
        {
            if (AlphaKeys.Contains(K) || NumberKeys.Contains(K))
                return true;
            return false;
        }

        /// <summary>
        /// Builds an Ellipse whose Fill is the brush produced by RGBrush for the colour. Size and
        /// position are left for the caller to set.
        /// </summary>
        public static Ellipse GetEllipse(Color color)
        {
            Ellipse ellipse = new();
            RGBrush rgBrush = new(color);
            ellipse.Fill = rgBrush.Brush;
            return ellipse;
        }

        /// <summary>
        /// Changes only gradient stop 1. The cast and index throw unless Fill is a
        /// RadialGradientBrush with at least two stops.
        /// </summary>
        public static void ChangeEllipseColor(Ellipse ellipse, Color color)
        {
            ((RadialGradientBrush)ellipse.Fill).GradientStops[1].Color = color;
        }

        public static void Beep()
        {
            System.Media.SystemSounds.Hand.Play();
        }

        /// <summary>
        /// Plays the same system Hand sound as Beep.
        /// </summary>
        public static void BarCodeBeep()
        {
            System.Media.SystemSounds.Hand.Play();
        }

        public static void DGridNotMovedKey(Key key)
        {
        }

        /// <summary>
        /// Prints PrintControl scaled to fit the printer page inside a one-inch margin on each
        /// side. While printing it temporarily replaces Application.Current.MainWindow with
        /// ParentWindow and hides Parent. The finally block puts back the window, the transform and
        /// Parent's visibility whether the dialog is cancelled, printing succeeds or it throws.
        /// </summary>
        public static void PrintVisual(Window ParentWindow, string Title, FrameworkElement Parent, FrameworkElement PrintControl)
        {
            Window CurrentMainWindow = Application.Current.MainWindow;

            try
            {
                Application.Current.MainWindow = ParentWindow;
                PrintDialog printDialog = new();
                if ((bool)printDialog.ShowDialog())
                {
                    Parent.Visibility = Visibility.Hidden;
                    double Margin = 96.0; // 96.0 is 1 inch, i.e. 2.54 cm margin.
                    Size Size = new(printDialog.PrintableAreaWidth - Margin * 2, printDialog.PrintableAreaHeight - Margin * 2);
                    // A single uniform scale keeps the aspect ratio by taking the smaller of the
                    // two ratios. On a page whose printable area is 816 x 1056 units, Size is 624
                    // x 864. A control 1000 x 500 then gets min(0.624, 1.728) = 0.624.
                    double Scale = Math.Min(Size.Width / PrintControl.ActualWidth, Size.Height / PrintControl.ActualHeight);
                    PrintControl.LayoutTransform = new ScaleTransform(Scale, Scale);
                    // Measure and Arrange re-lay out the control with the new transform and offset
                    // it by the margin before PrintVisual captures it.
                    PrintControl.Measure(Size);
                    PrintControl.Arrange(new Rect(Margin, Margin, Size.Width, Size.Height));
                    printDialog.PrintVisual(PrintControl, Title);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("Could not complete printing\n" + Title + "\n[ " + e.Message + " ]", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                Application.Current.MainWindow = CurrentMainWindow;
                // Clearing LayoutTransform returns the control to its on-screen size after the
                // print.
                PrintControl.LayoutTransform = null;
                Parent.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Creates FormattedText with a fixed "en-us" culture and a pixels-per-dip value of 1.0.
        /// The font defaults to Arial at size 9.
        /// </summary>
        public static FormattedText GetFormattedText(string Text, Brush Foreground, FontStyle Style, FontWeight Weight, FlowDirection Direction, string FontName = "Arial", double FontSize = 9.0)
        {
            return new FormattedText(Text, System.Globalization.CultureInfo.GetCultureInfo("en-us"), Direction, new Typeface(new FontFamily(FontName), Style, Weight, FontStretches.Normal), FontSize, Foreground, 1.0);
        }

        /// <summary>
        /// Vertical gradient that runs from white with alpha 170 at the top to fully transparent at
        /// the bottom.
        /// </summary>
        public static LinearGradientBrush TransparentLGB()
        {
            LinearGradientBrush lg = new() { StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) };
            GradientStop gs = new(new Color() { A = 170, R = 255, G = 255, B = 255 }, 0.0);
            lg.GradientStops.Add(gs);
            gs = new GradientStop(Colors.Transparent, 1.0);
            lg.GradientStops.Add(gs);
            return lg;
        }

        /// <summary>
        /// Parses bracketed items such as "[12] [3.5]" into DataPackets of the given type. After
        /// trimming, the text must start with '[' and have a ']' at index 2 or later. The item
        /// between them is parsed, and the rest after that ']' is trimmed and processed again.
        /// "[12] [3.5]" as Decimal yields 12 and 3.5. "[]" or text before '[' is rejected. DateTime
        /// and number parsing use the current culture.
        /// </summary>
        public static List<DataPacket> ListFromString(string ListString, DGridDataType DataType)
        {
            bool Invalid = false;
            List<DataPacket> DP = new();
            ListString = ListString.Trim();
            while (ListString.Length > 0)
            {
                int Start = ListString.IndexOf('[');
                int End = ListString.IndexOf(']');

                // End > 1 requires at least one character inside the brackets. Because the first
                // ']' is used, an item cannot itself contain ']'.
                if (Start == 0 && End > 1)
                {
                    int Length = End - Start - 1;
                    Start++;
                    try
                    {
                        switch (DataType)
                        {
                            case DGridDataType.Char:
                            case DGridDataType.String:
                                DP.Add(new DataPacket() { StringData = ListString.Substring(Start, Length) });
                                break;
                            case DGridDataType.DateTime:
                                DP.Add(new DataPacket() { DateTimeData = DateTime.Parse(ListString.Substring(Start, Length)) });
                                break;
                            case DGridDataType.Decimal:
                                DP.Add(new DataPacket() { DecimalData = decimal.Parse(ListString.Substring(Start, Length)) });
                                break;
                            case DGridDataType.Integer:
                                DP.Add(new DataPacket() { IntegerData = int.Parse(ListString.Substring(Start, Length)) });
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        Invalid = true;
                    }
                }
                else
                    Invalid = true;

                // Any bad item stops parsing with an exception that carries the remaining,
                // unparsed text. Packets already parsed are not returned.
                if (Invalid)
                    throw new DorlenoException("Data in invalid format !\n" + ListString);

                // Skips past the closing bracket. If DataType matches no case, the item is
                // consumed here without adding a packet.
                ListString = ListString.Substring(End + 1).Trim();
            }
            return DP;
        }

        /// <summary>
        /// Reduces a SHA-1 digest of the trimmed input to an int by summing each digest byte times
        /// its 1-based position. With 20 bytes of at most 255, the sum is at most 255 × 210 =
        /// 53550, so the result lies from 0 to 53550. Characters outside ASCII are encoded as '?'
        /// before hashing.
        /// </summary>
        public static int GetPasswordHash(string InputString)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(InputString.Trim());
            var sha1 = System.Security.Cryptography.SHA1.Create();
            var hash = sha1.ComputeHash(bytes);
            int i = 0;
            for (int j = 0; j < hash.Length; j++)
            {
                i = i + ((j + 1) * hash[j]);
            }
            return i;
        }

        /// <summary>
        /// Builds one RegionData for each culture name in the list. Names RegionInfo rejects are
        /// skipped. If the culture lookup alone fails, the region is still added, with LCID,
        /// Decimals and DateFormat left at their defaults. The list is sorted by English region
        /// name.
        /// </summary>
        public static List<RegionData> GetRegions()
        {
            string[] ALL = ("af-ZA,am-ET,ar-AE,ar-BH,ar-DZ,ar-EG,ar-IQ,ar-JO,ar-KW,ar-LB,ar-LY,ar-MA,ar-OM,ar-QA,ar-SA,ar-SY,ar-TN,ar-YE," +
                "as-IN,ba-RU,be-BY,bg-BG,bn-BD,bo-CN,br-FR,ca-ES,cs-CZ,cy-GB,da-DK,de-AT,de-CH,de-DE,de-LI,de-LU,dv-MV,dz-BT,el-GR," +
                "en-AU,en-BZ,en-CA,en-HK,en-ID,en-IE,en-JM,en-MY,en-NZ,en-PH,en-SG,en-TT,en-US,en-ZW,es-AR,es-BO,es-CL,es-CO,es-CR," +
                "es-CU,es-DO,es-EC,es-GT,es-HN,es-MX,es-NI,es-PA,es-PE,es-PR,es-PY,es-SV,es-UY,es-VE,et-EE,fa-AF,fa-IR,ff-NG,ff-SN," +
                "fi-FI,fo-FO,fr-BE,fr-CD,fr-CI,fr-CM,fr-HT,fr-MC,fr-ML,fr-RE,fy-NL,he-IL,hr-BA,hr-HR,hu-HU,hy-AM,is-IS,it-IT,ja-JP," +
                "ka-GE,kk-KZ,kl-GL,km-KH,ko-KR,ky-KG,lo-LA,lt-LT,lv-LV,mk-MK,mn-MN,ms-BN,mt-MT,my-MM,nb-NO,ne-NP,pl-PL,pt-BR,pt-PT," +
                "ro-MD,ro-RO,rw-RW,se-SE,si-LK,sk-SK,sl-SI,so-SO,sq-AL,sw-KE,tg-TJ,th-TH,ti-ER,tk-TM,tn-BW,tr-TR,uk-UA,ur-PK,vi-VN," +
                "zh-MO,zh-TW").Split(",");
            List<RegionData> Regions = new();
            foreach (var item in ALL)
            {
                try
                {
                    // RegionInfo accepts a culture name and resolves the region part, so "de-AT"
                    // yields the region for Austria.
                    RegionInfo ri = new(item);
                    RegionData regionData = new();
                    regionData.Region = ri;

                    try
                    {
                        var Info = System.Globalization.CultureInfo.GetCultureInfo(item);
                        regionData.LCID = item;
                        // Currency decimal digits and the short date pattern of the culture are
                        // kept as defaults for that country.
                        regionData.Decimals = Info.NumberFormat.CurrencyDecimalDigits;
                        regionData.DateFormat = Info.DateTimeFormat.ShortDatePattern;
                    }
                    catch (Exception)
                    {
                    }

                    Regions.Add(regionData);
                }
                catch (Exception)
                {
                }
            }
            Regions.Sort(CompareRegions);
            return Regions;
        }

        /// <summary>
        /// Comparison for List.Sort: null entries sort before non-null ones, and two nulls are
        /// equal. Others are ordered by Region.EnglishName with the culture-sensitive string
        /// CompareTo.
        /// </summary>
        public static int CompareRegions(RegionData x, RegionData y)
        {
            if (x == null)
            {
                if (y == null)
                    return 0;
                else
                    return -1;
            }
            else
            {
                if (y == null)
                    return 1;
                else
                    return x.Region.EnglishName.CompareTo(y.Region.EnglishName);
            }
        }

        /// <summary>
        /// Builds the message for rejected SQL text: the text, a blank line, an explanation, and
        /// the matched word in brackets.
        /// </summary>
        public static string GetSQLStringError(string SqlString, string es)
        {
            StringBuilder sb = new();
            sb.AppendLine(SqlString);
            sb.AppendLine("");
            sb.AppendLine("This string contains one or more of the following");
            sb.AppendLine("disallowed letter or symbols.");
            sb.Append("[ " + es + " ]");
            return sb.ToString();
        }

        /// <summary>
        /// Extension that returns the text unchanged if it contains no word from InvalidStrings,
        /// compared case-insensitively. Otherwise it throws for the first word found in list order.
        /// "Select * from X" throws on "select ".
        /// </summary>
        public static string GetValidatedSQLText(this string SqlString)
        {
            foreach (string item in InvalidStrings)
            {
                int Location = SqlString.IndexOf(item, StringComparison.OrdinalIgnoreCase);
                if (Location >= 0)
                    throw new DorlenoException(GetSQLStringError(SqlString, item));
            }
            return SqlString;
        }

        /// <summary>
        /// Same test as GetValidatedSQLText, but it shows a message box and returns false instead
        /// of throwing.
        /// </summary>
        public static bool IsValidSQLText(string SqlString)
        {
            foreach (string item in InvalidStrings)
            {
                int Location = SqlString.IndexOf(item, StringComparison.OrdinalIgnoreCase);
                if (Location >= 0)
                {
                    MessageBox.Show(GetSQLStringError(SqlString, item), "Disallowed Letters", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces each listed word with a space and trims the result. String.Replace with no
        /// comparison argument is ordinal and case-sensitive, unlike the case-insensitive search in
        /// the two methods above. So "drop " is replaced, but "DROP " stays in the text.
        /// </summary>
        public static string CleanSQLText(string SqlString)
        {
            string Clean = SqlString;
            foreach (string item in InvalidStrings)
                Clean = Clean.Replace(item, " ");
            Clean = Clean.Trim();
            return Clean;
        }

        /// <summary>
        /// Looks up the ID of the row in the ONEX table named by Table whose CODE equals Code. Code
        /// is screened by GetValidatedSQLText and trimmed, then passed as a parameter. Table is
        /// concatenated into the query text. An empty code, no matching row, an ID of 0 or any
        /// failure shows an error and returns 0.
        /// </summary>
        public static int GetIdFromCode(string Table, string Code)
        {
            int Id = 0;
            SqlConnection conn = null;
            try
            {
                Code = GetValidatedSQLText(Code).Trim();
                if (!string.IsNullOrEmpty(Code))
                {
                    conn = ConnectionString.GetConnection();
                    SqlCommand Cmd = new SqlCommand("SELECT ID FROM ONEX." + Table + " WHERE CODE = @CODE;", conn);
                    Cmd.Parameters.AddWithValue("@CODE", Code);
                    // ExecuteScalar returns null when no row matches. The cast below needs an int
                    // column; a DBNull or other type throws and is caught.
                    object? o = Cmd.ExecuteScalar();
                    if (o != null)
                        Id = (int)o;
                }
                else
                    throw new DorlenoException("Invalid Code !");

                if (Id == 0)
                    throw new DorlenoException("Invalid Code !");
            }
            catch (Exception e)
            {
                ExceptionMessage.ShowError(e, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(conn);
            }
            return Id;
        }

        public static string GetUpdatedTime()
        {
            return "Update Time : " + DateTime.Now.ToString(Settings.Global.DateTimeFormatString);
        }

        /// <summary>
        /// Returns the position (0, 1 or 2) of the given date part among the Y, M and D letters of
        /// Settings.Global.DateFormatString, using the first occurrence of each. For "dd-MM-yyyy",
        /// uppercased to "DD-MM-YYYY", the indexes are Y 6, M 3 and D 0. Year gives 2, Month 1 and
        /// Day 0.
        /// </summary>
        public static int DatePartIndex(DatePart datePart)
        {
            string S = Settings.Global.DateFormatString.ToUpper();
            int YearIndex = S.IndexOf('Y');
            int MonthIndex = S.IndexOf('M');
            int DayIndex = S.IndexOf('D');
            const int Ascending = 0;
            const int Descending = 2;
            int Min = Math.Min(Math.Min(YearIndex, MonthIndex), DayIndex);
            int Max = Math.Max(Math.Max(YearIndex, MonthIndex), DayIndex);
            // A part that is neither first nor last keeps the middle position 1.
            int Mid = 1;
            if (datePart == DatePart.Year)
            {
                if (YearIndex == Min)
                    Mid = Ascending;
                if (YearIndex == Max)
                    Mid = Descending;
            }
            if (datePart == DatePart.Month)
            {
                if (MonthIndex == Min)
                    Mid = Ascending;
                if (MonthIndex == Max)
                    Mid = Descending;
            }
            if (datePart == DatePart.Day)
            {
                if (DayIndex == Min)
                    Mid = Ascending;
                if (DayIndex == Max)
                    Mid = Descending;
            }
            return Mid;
        }

        /// <summary>
        /// One-letter code for each type. Values not listed return "".
        /// </summary>
        public static string GetJWPBNShortName(JWPBNTypes jWPBNTypes)
        {
            switch (jWPBNTypes)
            {
                case JWPBNTypes.JobWork:
                    return "J";
                case JWPBNTypes.WorkOrder:
                    return "W";
                case JWPBNTypes.Project:
                    return "P";
                case JWPBNTypes.BOM:
                    return "B";
                case JWPBNTypes.NoteReason:
                    return "N";
                default:
                    break;
            }
            return "";
        }

        public static string GetJWPBNName(JWPBNTypes jWPBNType)
        {
            switch (jWPBNType)
            {
                case JWPBNTypes.BOM:
                    return "Bill of Materials";
                case JWPBNTypes.JobWork:
                    return "Job Work";
                case JWPBNTypes.Project:
                    return "Project";
                case JWPBNTypes.WorkOrder:
                    return "Work Order";
                case JWPBNTypes.NoteReason:
                    return "Reason for Debit or Credit Note";
                default:
                    break;
            }
            return "";
        }

        /// <summary>
        /// Table name for each type. Values not listed return "".
        /// </summary>
        public static string GetJWPBNTable(JWPBNTypes jWPBNType)
        {
            switch (jWPBNType)
            {
                case JWPBNTypes.BOM:
                    return "BOM";
                case JWPBNTypes.JobWork:
                    return "JOB";
                case JWPBNTypes.Project:
                    return "PROJECT";
                case JWPBNTypes.WorkOrder:
                    return "WORKORDER";
                case JWPBNTypes.NoteReason:
                    return "NOTEREASON";
                default:
                    break;
            }
            return "";
        }

        public static string GetEWAYIOVCName(EWAYIOVCTypes eWAYIOVCType)
        {
            switch (eWAYIOVCType)
            {
                case EWAYIOVCTypes.EWAYType:
                    return "Supply Subtype";
                case EWAYIOVCTypes.VehicleType:
                    return "Vehicle Type";
                case EWAYIOVCTypes.CancelReason:
                    return "Reason for Cancellation";
                default:
                    break;
            }
            return "";
        }

        /// <summary>
        /// Table name for each type. Values not listed return "".
        /// </summary>
        public static string GetEWAYIOVCTable(EWAYIOVCTypes eWAYIOVCType)
        {
            switch (eWAYIOVCType)
            {
                case EWAYIOVCTypes.EWAYType:
                    return "EWAYTYPE";
                case EWAYIOVCTypes.VehicleType:
                    return "VEHICLETYPE";
                case EWAYIOVCTypes.CancelReason:
                    return "EWAYCANCELREASON";
                default:
                    break;
            }
            return "";
        }

        /// <summary>
        /// Sets IsNull to true when the value is zero. It never sets it back to false, so a
        /// caller's earlier true survives. The value itself is not changed.
        /// </summary>
        public static void CoerceDecimal(ref decimal dml, ref bool IsNull)
        {
            if (dml == 0)
                IsNull = true;
        }

        public static void CoerceInteger(ref int INT, ref bool IsNull)
        {
            if (INT == 0)
                IsNull = true;
        }

        /// <summary>
        /// When data is not yet in exclusive mode, non-administrators get a denial and
        /// administrators are asked whether to open the SingleUser dialog as a modal owned by
        /// owner. If exclusive mode is already on, nothing is shown. The method returns no result,
        /// so it does not report whether exclusive mode was obtained.
        /// </summary>
        public static void GetExclusiveMode(string Title, Window owner)
        {
            if (!Settings.Global.IsExclusive)
            {
                if (!Settings.Global.IsDataAdministrator)
                {
                    AlertBox.MessageBoxEx("Access denied !\n\nAccess to\n" + Title + "\nis restricted to the Administrator.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                if (AlertBox.MessageBoxEx("Exclusive use of the data is required for\n" + Title +
                    ".\n\nSelect Single User Mode ?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    SingleUser SU = new();
                    SU.Owner = owner;
                    SU.ShowDialog();
                }
            }
        }

        /// <summary>
        /// SHA-1 of the ASCII bytes of data, returned as Base64. The 20-byte digest always encodes
        /// to 28 characters ending in one '='. Unlike GetPasswordHash, the input is not trimmed.
        /// </summary>
        public static string ComputeHash(string data)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(data);
            var sha1 = System.Security.Cryptography.SHA1.Create();
            var hash = sha1.ComputeHash(bytes);
            return Convert.ToBase64String(hash);
        }

        /// <summary>
        /// Decodes the 20 digest bytes as ASCII text. Every byte above 127 decodes to '?', so
        /// different digests can give the same string.
        /// </summary>
        public static string ComputeRawHash(string data)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(data);
            var sha1 = System.Security.Cryptography.SHA1.Create();
            var hash = sha1.ComputeHash(bytes);
            return Encoding.ASCII.GetString(hash);
        }

        /// <summary>
        /// Encodes through ASCII, so characters outside ASCII become '?' before Base64 encoding and
        /// do not round-trip.
        /// </summary>
        public static string StringToBase64String(string Data)
        {
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(Data));
        }

        /// <summary>
        /// Throws FormatException when Data is not valid Base64.
        /// </summary>
        public static string Base64StringToString(string Data)
        {
            return Encoding.ASCII.GetString(Convert.FromBase64String(Data));
        }

        /// <summary>
        /// Evaluates a flat expression of decimal numbers joined by + - * / % strictly left to
        /// right, with no precedence and no brackets. "2+3*4" gives 20, not 14. "%" takes a
        /// percentage of the running result: "200%15" gives 30. It returns (false, 0) for blank
        /// text, a single number, an empty operand such as a leading "-5" or "2++3", or an operand
        /// that does not parse. Division by zero returns false with the partial result. Decimal
        /// overflow is not caught and propagates.
        /// </summary>
        public static Tuple<bool, decimal> Calculator(string MathString)
        {
            bool IsValid = false;
            decimal Result = 0;
            var chars = MathString.Trim().ToUpper().ToCharArray();
            if (chars.Length > 0)
            {
                List<char> chs = new();
                for (int i = 0; i < chars.Length; i++)
                {
                    if (chars[i] != ' ')
                        chs.Add(chars[i]);
                }
                if (chs.Count > 0)
                {
                    chars = new char[chs.Count];
                    for (int i = 0; i < chs.Count; i++)
                        chars[i] = chs[i];

                    MathString = new string(chars);
                    // Splitting on the operator characters leaves only operands; an empty piece
                    // means two operators in a row or an operator at either end.
                    string[] data = MathString.Split(new char[] { '+', '-', '*', '/', '%' });
                    if (data.Length > 0)
                    {
                        bool Invalid = false;
                        foreach (string item in data)
                        {
                            if (string.IsNullOrEmpty(item))
                            {
                                Invalid = true;
                                break;
                            }
                        }
                        if (!Invalid)
                        {
                            decimal[] values = new decimal[data.Length];
                            for (int i = 0; i < data.Length; i++)
                            {
                                decimal d = 0;
                                // TryParse uses the current culture and its default number style,
                                // which allows group separators. In an en-US culture, "1,000+1"
                                // gives 1001.
                                if (decimal.TryParse(data[i], out d))
                                {
                                    values[i] = d;
                                }
                                else
                                {
                                    Invalid = true;
                                    break;
                                }
                            }
                            if (!Invalid)
                            {
                                if (values.Length >= 2)
                                {
                                    chars = MathString.ToCharArray();
                                    List<char> operators = new();
                                    for (int j = 0; j < chars.Length; j++)
                                    {
                                        switch (chars[j])
                                        {
                                            case ',':
                                            case '.':
                                                break;
                                            case '+':
                                                operators.Add('+');
                                                break;
                                            case '-':
                                                operators.Add('-');
                                                break;
                                            case '*':
                                                operators.Add('*');
                                                break;
                                            case '/':
                                                operators.Add('/');
                                                break;
                                            case '%':
                                                operators.Add('%');
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    // Each operator is also a split point, so the operator count
                                    // is always one less than the operand count here. With two or
                                    // more operands there is at least one operator.
                                    if (operators.Count > 0 && operators.Count == values.Length - 1)
                                    {
                                        // The running result starts at the first operand, and
                                        // operator k combines it with operand k + 1.
                                        Result = values[0];
                                        for (int k = 0; k < operators.Count; k++)
                                        {
                                            switch (operators[k])
                                            {
                                                case ',':
                                                case '.':
                                                    break;
                                                case '+':
                                                    Result += values[k + 1];
                                                    break;
                                                case '-':
                                                    Result -= values[k + 1];
                                                    break;
                                                case '*':
                                                    Result *= values[k + 1];
                                                    break;
                                                case '/':
                                                    // A zero divisor marks the result invalid but the
                                                    // loop goes on, so later operators still apply to
                                                    // the unchanged result.
                                                    if (values[k + 1] == 0)
                                                        Invalid = true;
                                                    else
                                                        Result /= values[k + 1];
                                                    break;
                                                case '%':
                                                    Result = (Result * values[k + 1]) / 100;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        IsValid = !Invalid;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return new Tuple<bool, decimal>(IsValid, Result);
        }

        /// <summary>
        /// English region names in the same sorted order as GetRegions.
        /// </summary>
        public static List<string> GetCountryList()
        {
            List<string> CountryList = new List<string>();
            var RegionList = GetRegions();
            foreach (var region in RegionList)
                CountryList.Add(region.Region.EnglishName);
            return CountryList;
        }

        /// <summary>
        /// Replaces all rows of D with copies of S's rows, matching values by column name. D must
        /// contain every column name of S, or the assignment throws. Columns only in D get their
        /// default values.
        /// </summary>
        public static void CopyTable(DataTable S, DataTable D)
        {
            D.Rows.Clear();
            foreach (DataRow OldRow in S.Rows)
            {
                DataRow NewRow = D.NewRow();
                foreach (DataColumn column in S.Columns)
                {
                    NewRow[column.ColumnName] = OldRow[column.ColumnName];
                }
                D.Rows.Add(NewRow);
            }
        }

        /// <summary>
        /// Table name built from a suffix and the operator number, so Suffix "A" with
        /// Settings.Operator 7 gives "REPORTA7".
        /// </summary>
        public static string GetReportTableName(string Suffix = "A")
        {
            return "REPORT" + Suffix + Settings.Operator.ToString();
        }

        /// <summary>
        /// Today's date if it lies within the Settings.StartDate–EndDate range. Otherwise EndDate,
        /// also when today is before StartDate.
        /// </summary>
        public static DateTime GetReportDate()
        {
            DateTime Date = DateTime.Now.GetJustDate();
            if (Date < Settings.StartDate || Date > Settings.EndDate)
                Date = (DateTime)Settings.EndDate;
            return Date.Date;
        }

        /// <summary>
        /// Reads a date from text in yyyyMMdd layout: characters 0–3 are the year, 4–5 the month
        /// and 6–7 the day. Anything after the eighth character is ignored. Short text or an
        /// impossible date throws.
        /// </summary>
        public static DateTime GetDateFromString(string DateString)
        {
            return new DateTime(int.Parse(DateString.Substring(0, 4)), int.Parse(DateString.Substring(4, 2)), int.Parse(DateString.Substring(6, 2)));
        }

        /// <summary>
        /// On failure it shows the error, sets Date to DateTime.Now and returns false.
        /// </summary>
        public static bool TryGetDateFromString(string DateString, out DateTime Date)
        {
            bool b = false;
            Date = DateTime.Now;
            try
            {
                Date = GetDateFromString(DateString);
                b = true;
            }
            catch (System.Exception e)
            {
                b = false;
                ExceptionMessage.ShowError(e, "Invalid Property !");
            }
            return b;
        }

        /// <summary>
        /// The currency symbol and a space are prefixed only when Settings.TotalCurrency is on. The
        /// number uses Settings.Global.NumberFormat in both cases.
        /// </summary>
        public static string GetFormattedAmount(decimal Amount)
        {
            if (Settings.TotalCurrency)
                return Settings.Country.CurrencySymbol + " " + Amount.ToString(Settings.Global.NumberFormat);
            return Amount.ToString(Settings.Global.NumberFormat);
        }

        /// <summary>
        /// Splits the inclusive day range into periods of the given interval, in date order. Every
        /// day is visited, and for non-daily intervals the containing period is clipped to Start
        /// and End and added only if not already present. With monthly steps, from the 10th of one
        /// month to the 5th two months later gives three periods: the 10th to month end, the whole
        /// middle month, and the 1st to the 5th. Start after End gives an empty list.
        /// </summary>
        public static List<Tuple<DateTime, DateTime>> GetPeriods(DateTime Start, DateTime End, Period Interval)
        {
            Start = Start.GetJustDate();
            End = End.GetJustDate();
            List<Tuple<DateTime, DateTime>> Periods = new();
            DateTime D1 = DateTime.Now;
            DateTime D2 = DateTime.Now;
            for (DateTime i = Start; i <= End; i = i.AddDays(1.0))
            {
                switch (Interval)
                {
                    case Period.Daily:
                        Periods.Add(new Tuple<DateTime, DateTime>(i, i));
                        break;
                    case Period.Weekly:
                        // These extension methods fill D1 and D2 from day i.
                        i.GetWeek(out D1, out D2);
                        break;
                    case Period.Monthly:
                        i.GetMonth(out D1, out D2);
                        break;
                    case Period.Quarterly:
                        i.GetQuarter(out D1, out D2);
                        break;
                }
                if (Interval != Period.Daily)
                {
                    if (D1 < Start)
                        D1 = Start;
                    if (D2 > End)
                        D2 = End;
                    // Each day is checked against all stored periods, so the work grows with days
                    // times periods.
                    bool Add = true;
                    foreach (var item in Periods)
                    {
                        if (item.Item1 == D1 && item.Item2 == D2)
                        {
                            Add = false;
                            break;
                        }
                    }
                    if (Add)
                        Periods.Add(new Tuple<DateTime, DateTime>(D1, D2));
                }
            }
            return Periods;
        }

        /// <summary>
        /// Draws a 100 × 100 logo and saves it in the chosen image format. Three vertical bars 12
        /// units wide at x 20, 44 and 68 are merged into one clip, so only the parts of the path
        /// figure inside the bars are painted. The fill is a vertical gradient from DodgerBlue to
        /// AllColors.DarkColor.
        /// </summary>
        public static void GetLogo(ImageType ImageType, string FileName)
        {
            DrawingVisual drawingVisual = new();
            Brush brush = LGBrush.GetBrush(Colors.DodgerBlue, AllColors.DarkColor, new Point(0, 0), new Point(0, 1));
            using (DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, 100, 100));
                System.Windows.Media.Geometry r1 = new RectangleGeometry(new Rect(20, 0, 12, 100));
                System.Windows.Media.Geometry r2 = new RectangleGeometry(new Rect(44, 0, 12, 100));
                CombinedGeometry combinedGeometry = new();
                combinedGeometry.Geometry1 = r1;
                combinedGeometry.Geometry2 = r2;
                combinedGeometry.GeometryCombineMode = GeometryCombineMode.Union;
                System.Windows.Media.Geometry r3 = new RectangleGeometry(new Rect(68, 0, 12, 100));
                CombinedGeometry combinedGeometry1 = new();
                combinedGeometry1.Geometry1 = combinedGeometry;
                combinedGeometry1.Geometry2 = r3;
                combinedGeometry1.GeometryCombineMode = GeometryCombineMode.Union;
                // The clip applies to every drawing until Pop, which limits the path to the three
                // bars.
                drawingContext.PushClip(combinedGeometry1);
                PathGeometry g1 = new();
                PathFigureCollectionConverter pathFigureCollectionConverter = new();
                g1.Figures = (PathFigureCollection)pathFigureCollectionConverter.ConvertFromString("M 20,100 L 20,20 50,0, 80,20 80,100 50,80 20,100 20,20");
                drawingContext.DrawGeometry(brush, null, g1);
                drawingContext.Pop();
            }
            // Renders at 96 dpi, so one drawing unit is one pixel and the bitmap is 100 × 100
            // pixels.
            RenderTargetBitmap renderTargetBitmap = new(100, 100, 96, 96, PixelFormats.Pbgra32);
            renderTargetBitmap.Render(drawingVisual);
            BitmapEncoder bitmapEncoder = null;
            switch (ImageType)
            {
                case ImageType.JPG:
                    bitmapEncoder = new JpegBitmapEncoder();
                    break;
                case ImageType.PNG:
                    bitmapEncoder = new PngBitmapEncoder();
                    break;
                case ImageType.BMP:
                    bitmapEncoder = new BmpBitmapEncoder();
                    break;
            }
            BitmapFrame bitmapFrame = BitmapFrame.Create(renderTargetBitmap);
            bitmapEncoder.Frames.Add(bitmapFrame);
            // File.Create overwrites an existing file with the same name.
            using (FileStream fileStream = File.Create(FileName))
            {
                bitmapEncoder.Save(fileStream);
            }
        }

        /// <summary>
        /// Asks for a folder and name through the FileFolder dialog, then writes Text to name +
        /// ".TXT" in that folder, deleting any existing file first. Cancelling returns false with
        /// no message. Errors are shown and return false. The confirmation is shown from finally
        /// only after a successful write.
        /// </summary>
        public static bool SaveTextFile(string Text, string FileName = "TextData")
        {
            bool b = false;
            try
            {
                Printer.CheckDataPath();
                FileFolder fileFolder = new();
                fileFolder.FileName = FileName;
                fileFolder.ShowDialog();
                if (!fileFolder.IsCancelled)
                {
                    FileName = fileFolder.FolderName + "\\" + fileFolder.FileName + ".TXT";
                    if (File.Exists(FileName))
                        File.Delete(FileName);
                    File.WriteAllText(FileName, Text);
                    b = true;
                }
            }
            catch (Exception e)
            {
                b = false;
                ExceptionMessage.ShowError(e, "Error");
            }
            finally
            {
                if (b)
                {
                    AlertBox.MessageBoxEx("Text is saved to\n" + FileName, "", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

            return b;
        }

        /// <summary>
        /// Shows the BrowseFolder dialog and returns the chosen full path. It returns "" when the
        /// dialog is cancelled or an error occurs.
        /// </summary>
        public static string FileExplorer(Window Owner = null, bool IsFile = false, string Extension = "")
        {
            string FullPath = "";
            try
            {
                BrowseFolder BrowseFolder = new();
                BrowseFolder.IsFile = IsFile;
                BrowseFolder.Extension = Extension;
                BrowseFolder.Owner = Owner;
                BrowseFolder.ShowDialog();
                if (!BrowseFolder.IsCancelled)
                    FullPath = BrowseFolder.FullPath;
            }
            catch (Exception e)
            {
                ExceptionMessage.ShowError(e, "File System");
            }

            return FullPath;
        }

        /// <summary>
        /// Gives the same results as GetDecimals: the exponent for positive powers of ten that
        /// IsDual rejects, otherwise 0.
        /// </summary>
        public static int GetDecimalsInConversion(decimal Conversion)
        {
            if (Conversion <= 0 || IsDual(Conversion))
                return 0;
            return (int)Math.Log10(Convert.ToDouble(Conversion));
        }

        /// <summary>
        /// Runs the ONEX.TILLSELECTED procedure with the operator, session and till from Settings.
        /// Returns true if the call completes and false, after showing the error, if it throws.
        /// </summary>
        public static bool SaveTill()
        {
            bool b = false;
            SqlConnection conn = null;
            try
            {
                conn = ConnectionString.GetConnection();
                SqlCommand C = new SqlCommand("EXEC ONEX.TILLSELECTED @OPERATOR, @SESSION, @TILL; ", conn);
                C.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                C.Parameters.AddWithValue("@SESSION", Settings.Session);
                C.Parameters.AddWithValue("@TILL", Settings.Till);
                C.ExecuteNonQuery();
                b = true;
            }
            catch (Exception e)
            {
                b = false;
                ExceptionMessage.ShowError(e, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(conn);
            }
            return b;
        }

        /// <summary>
        /// The sales-team salesperson linked to the current user: the user's LEAD salesman
        /// (OPERATOR.SALESMAN) is the one a sales-team salesperson names in LSALESMAN. Gives
        /// (false, 0, "") when the user has no such salesperson.
        /// </summary>
        public static (bool auth, int user, string name) GetSalesTeamSalesperson()
        {
            bool auth = false;
            int user = 0;
            string name = "";
            SqlConnection conn = null;
            try
            {
                conn = ConnectionString.GetConnection();
                SqlCommand C = new SqlCommand("SELECT S.ID, S.NAME FROM ONEX.OPERATOR AS O INNER JOIN ONEX.S_SALESMAN AS S ON S.LSALESMAN = O.SALESMAN " +
                    "WHERE O.ID = @OPERATOR AND O.SALESMAN > 0;", conn);
                C.Parameters.AddWithValue("@OPERATOR", Settings.Operator);
                using (SqlDataReader R = C.ExecuteReader())
                {
                    // Only the first row is read, so when several salespeople name the same
                    // LSALESMAN, the one returned depends on the row order from the server. If
                    // NAME is NULL, GetString throws after auth and user are set, so the method
                    // returns (true, id, "").
                    if (R.Read())
                    {
                        auth = true;
                        user = R.GetInt32(0);
                        name = R.GetString(1);
                    }
                }
            }
            catch (Exception e)
            {
                ExceptionMessage.ShowError(e, "Sales Team");
            }
            finally
            {
                ConnectionString.CloseConnection(conn);
            }
            return (auth, user, name);
        }

        /// <summary>
        /// Returns the ACCOUNT name for Id. It returns "" when no row exists, the name is NULL, or
        /// the query fails.
        /// </summary>
        public static string GetAccount(int Id)
        {
            string Account = "";
            SqlConnection conn = null;
            try
            {
                conn = ConnectionString.GetConnection();
                SqlCommand cmd = new SqlCommand(("SELECT NAME FROM ONEX.ACCOUNT WHERE ID = " + Id.ToString()) + ";", conn);
                object? oAccount = cmd.ExecuteScalar();
                if (oAccount != null && oAccount != DBNull.Value)
                    Account = (string)oAccount;
            }
            catch (Exception e)
            {
                ExceptionMessage.ShowError(e, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(conn);
            }

            return Account;
        }

        /// <summary>
        /// Returns the PICTURE value of the GOODS row with Id. It returns "" when no row exists,
        /// the value is NULL, or the query fails.
        /// </summary>
        public static string GetImageUrl(int Id)
        {
            string ImageUrl = "";
            SqlConnection conn = null;
            try
            {
                conn = ConnectionString.GetConnection();
                SqlCommand cmd = new SqlCommand(("SELECT PICTURE FROM ONEX.GOODS WHERE ID = " + Id.ToString()) + ";", conn);
                object? oImageUrl = cmd.ExecuteScalar();
                if (oImageUrl != null && oImageUrl != DBNull.Value)
                    ImageUrl = (string)oImageUrl;
            }
            catch (Exception e)
            {
                ExceptionMessage.ShowError(e, "Error");
            }
            finally
            {
                ConnectionString.CloseConnection(conn);
            }

            return ImageUrl;
        }

        /// <summary>
        /// Downloads the body at url synchronously with a new HttpClient and returns it as a byte
        /// array. The body is copied whatever the HTTP status, and network errors are not caught
        /// here.
        /// </summary>
        public static byte[]? UrlToBytes(string url)
        {
            using var httpClient = new HttpClient();
            HttpRequestMessage message = new(HttpMethod.Get, url);
            using (HttpResponseMessage response = httpClient.Send(message))
            {
                using (Stream stream = response.Content.ReadAsStream())
                {
                    using MemoryStream memoryStream = new();
                    stream.CopyTo(memoryStream);
                    return memoryStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Loads an image from a URL. Any failure shows an error and returns null.
        /// </summary>
        public static BitmapImage? GetImage(string ImageUrl)
        {
            BitmapImage? BitmapImage = null;
            try
            {
                byte[]? Image = UrlToBytes(ImageUrl);
                if (Image != null)
                {
                    using (var stream = new MemoryStream(Image))
                    {
                        BitmapImage = new BitmapImage();
                        BitmapImage.BeginInit();
                        // OnLoad makes EndInit read the whole stream at once, so the MemoryStream
                        // can be disposed when the using block ends.
                        BitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        BitmapImage.StreamSource = stream;
                        BitmapImage.EndInit();
                    }
                    // Freezing makes the bitmap read-only, so it can be shared across threads.
                    BitmapImage.Freeze();
                }
                BitmapImage.Freeze();
            }
            catch (Exception e)
            {
                BitmapImage = null;
                ExceptionMessage.ShowError(e, "Error");
            }

            return BitmapImage;
        }

        public static bool IsUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || !url.ToLower().Contains("https://"))
                return false;
            return true;
        }

        /// <summary>
        /// Saves the content at Url to a file in Settings.Global.DataPath named "dfo" + operator
        /// number + "c" + Counter, without an extension, and returns that path. Counter keeps files
        /// for one operator apart. Any failure shows an error and returns "".
        /// </summary>
        public static string DownloadFile(string Url, int Counter)
        {
            string FileName = Settings.Global.DataPath + "\\dfo" + Settings.Operator.ToString() + "c" + Counter.ToString();
            try
            {
                Printer.CheckDataPath();
                if (File.Exists(FileName))
                    File.Delete(FileName);

                byte[]? Data = UrlToBytes(Url);
                using FileStream newFile = new(FileName, FileMode.Create, FileAccess.Write);
                newFile.Write(Data, 0, Data.Length);
            }
            catch (Exception e)
            {
                FileName = "";
                ExceptionMessage.ShowError(e, "Error");
            }

            return FileName;
        }
    }
}
