/*
 * Exposes application-wide settings, permissions, number and date formats, folder paths and theme
 * brushes as properties for data binding. Each getter reads Settings, AccessControl, AllColors or
 * related classes when it is called, so no value is cached here. After those sources change,
 * NotifyChange raises PropertyChanged for every property name so that bound views read the values
 * again. GlobalStrings holds static interface text, some of it built from the tax system name, and
 * has its own static change event. ListType turns a string of one-letter codes into a list of code
 * and display-name pairs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Dorleno
{
	/// <summary>
	/// Most getters here go through Settings.Global rather than this instance, so they give the
	/// values of the shared global object even when read on another instance.
	/// </summary>
	public class GlobalBindableProperties : INotifyPropertyChanged
	{
		/// <summary>
		/// Falls back to the TIN when no separate e-invoice subscriber is set, whether the setting
		/// is null or an empty string.
		/// </summary>
		public string eInvoiceSubscriber
		{
			get
			{
				if (string.IsNullOrEmpty(Settings.ESubscriber))
					return Settings.TIN;
				else
					return Settings.ESubscriber;
			}
		}

		/// <summary>
		/// Uses the same fallback as eInvoiceSubscriber: an empty or null WSubscriber gives
		/// Settings.TIN.
		/// </summary>
		public string eWaySubscriber
		{
			get
			{
				if (string.IsNullOrEmpty(Settings.WSubscriber))
					return Settings.TIN;
				else
					return Settings.WSubscriber;
			}
		}

		public bool IsDataAdministrator
		{
			get
			{
				return AccessControl.Administrator;
			}
		}

		/// <summary>
		/// Broader than IsDataAdministrator: a data administrator always qualifies, and so does any
		/// user granted the Administrator token on the General entity.
		/// </summary>
		public bool IsAdministrator
		{
			get
			{
				if (AccessControl.Administrator || AccessControl.HasPermission(AccessEntity.General, AccessToken.Administrator))
					return true;

				return false;
			}
		}

		public bool IsModeChangeable
		{
			get
			{
				// The && chain short-circuits, so a null FullModeWindow gives false before Board
				// is touched. Besides the rights check, the board must have no TransBox and zero
				// open documents.
				if (Settings.Global.IsDataAdministrator && Settings.FullModeWindow != null && Settings.FullModeWindow.Board.TransBox == null && Settings.FullModeWindow.Board.Documents.Count == 0)
					return true;

				return false;
			}
		}

		public bool IsSettingsPaneEnabled
		{
			get
			{
				// Same board checks as IsModeChangeable, but gated on the broader IsAdministrator
				// instead of IsDataAdministrator.
				if (Settings.Global.IsAdministrator && Settings.FullModeWindow != null && Settings.FullModeWindow.Board.TransBox == null && Settings.FullModeWindow.Board.Documents.Count == 0)
					return true;

				return false;
			}
		}

		public bool IsLocationChangeable
		{
			get
			{
				// Needs the ChangeLocation permission and the same idle board: a FullModeWindow
				// present, no TransBox and no documents.
				if (AccessControl.HasPermission(AccessEntity.General, AccessToken.ChangeLocation) && Settings.FullModeWindow != null && Settings.FullModeWindow.Board.TransBox == null &&
					Settings.FullModeWindow.Board.Documents.Count == 0)
					return true;

				return false;
			}
		}

		public bool IsFinYearChangeable
		{
			get
			{
				// Same idle-board rule as IsLocationChangeable, gated on the FinYear permission.
				if (AccessControl.HasPermission(AccessEntity.General, AccessToken.FinYear) && Settings.FullModeWindow != null && Settings.FullModeWindow.Board.TransBox == null &&
					Settings.FullModeWindow.Board.Documents.Count == 0)
					return true;

				return false;
			}
		}

		public bool NoOpenDocuments
		{
			get
			{
				// This is the board condition shared by the four properties above, without any
				// permission check. Without a FullModeWindow the result is false, not true.
				if (Settings.FullModeWindow != null && Settings.FullModeWindow.Board.TransBox == null && Settings.FullModeWindow.Board.Documents.Count == 0)
					return true;

				return false;
			}
		}

		public string UserName
		{
			get
			{
				if (string.IsNullOrEmpty(Settings.UserName))
					return "";
				else
					return Settings.UserName;
			}
		}

		public DateTime? Today
		{
			get
			{
				return Settings.Today;
			}
		}

		public int CountryId
		{
			get
			{
				return Settings.CountryId;
			}
		}

		public int StateId
		{
			get
			{
				return Settings.StateId;
			}
		}

		public string StateType
		{
			get
			{
				// A missing Country and an empty StateType both give "". The name and currency
				// properties below follow the same pattern, so bindings never receive null from
				// them.
				if (Settings.Country != null)
				{
					if (string.IsNullOrEmpty(Settings.Country.StateType))
						return "";
					else
						return Settings.Country.StateType;
				}
				else
					return "";
			}
		}

		public string StateName
		{
			get
			{
				if (Settings.State != null)
				{
					if (string.IsNullOrEmpty(Settings.State.Name))
						return "";
					else
						return Settings.State.Name;
				}
				else
					return "";
			}
		}

		public string StateCode
		{
			get
			{
				if (Settings.State != null)
				{
					if (string.IsNullOrEmpty(Settings.State.Code))
						return "";
					else
						return Settings.State.Code;
				}
				else
					return "";
			}
		}

		public string CountryName
		{
			get
			{
				if (Settings.Country != null)
				{
					if (string.IsNullOrEmpty(Settings.Country.Name))
						return "";
					else
						return Settings.Country.Name;
				}
				else
					return "";
			}
		}

		public string CurrencyName
		{
			get
			{
				if (Settings.Country != null)
				{
					if (string.IsNullOrEmpty(Settings.Country.CurrencyName))
						return "";
					else
						return Settings.Country.CurrencyName;
				}
				else
					return "";
			}
		}

		public string CurrencySymbol
		{
			get
			{
				if (Settings.Country != null)
				{
					if (string.IsNullOrEmpty(Settings.Country.CurrencySymbol))
						return "";
					else
						return Settings.Country.CurrencySymbol;
				}
				else
					return "";
			}
		}

		public int Decimals
		{
			get
			{
				// With no Country the result is 0 decimals.
				if (Settings.Country != null)
					return Settings.Country.Decimals;
				else
					return 0;
			}
		}

		public string NumberFormat
		{
			get
			{
				// Precedence: DefFormat wins and gives the standard "N" format. Otherwise a
				// Country with Decimals = 2 gives "F2", fixed-point with two places and no group
				// separators.
				if (Settings.DefFormat)
					return "N";

				if (Settings.Country == null)
					return "N";
				else
					return "F" + Settings.Country.Decimals.ToString();
			}
		}

		public string BaseNumberFormat
		{
			get
			{
				// Same as NumberFormat but ignores DefFormat, so it always follows the country's
				// decimals when a Country exists.
				if (Settings.Country == null)
					return "N";
				else
					return "F" + Settings.Country.Decimals.ToString();
			}
		}

		public int QuantityDecimals
		{
			get
			{
				return Settings.GoodsSetting.Decimals;
			}
		}

		public string QuantityFormat
		{
			get
			{
				// Builds a fixed-point format from the goods decimals. For example, Decimals = 3
				// gives "F3".
				return "F" + Settings.GoodsSetting.Decimals.ToString();
			}
		}

		public string CompanyName
		{
			get
			{
				if (string.IsNullOrEmpty(Settings.Name))
					return "";
				else
					return Settings.Name;
			}
		}

		public string CompanyAddress
		{
			get
			{
				// Each later part is preceded by a separator only when something has already been
				// collected. For example, parts "A", "B", "C", state "S", country "N" and pin "P"
				// give "A B C S N - P".
				string handle = Settings.AddressA.Trim();
				handle += string.IsNullOrEmpty(handle) ? "" : " ";
				handle += Settings.AddressB.Trim();
				handle += string.IsNullOrEmpty(handle) ? "" : " ";
				handle += Settings.City.Trim();
				handle += string.IsNullOrEmpty(handle) ? "" : " ";
				handle += Settings.Global.StateName;
				handle += string.IsNullOrEmpty(handle) ? "" : " ";
				handle += Settings.Global.CountryName;

				// The pin is joined with " - " rather than a space, and only when a pin is set.
				if (!string.IsNullOrEmpty(Settings.Pin))
				{
					handle += string.IsNullOrEmpty(handle) ? "" : " - ";
					handle += Settings.Pin.Trim();
				}

				return handle;
			}
		}

		public bool IsExclusive
		{
			get
			{
				return Settings.IsExclusive;
			}
		}

		public DateTime? StartDate
		{
			get
			{
				return Settings.StartDate;
			}
		}

		public DateTime? EndDate
		{
			get
			{
				return Settings.EndDate;
			}
		}

		public DateTime? StartAllDate
		{
			get
			{
				return Settings.StartAllDate;
			}
		}

		public DateTime? EndAllDate
		{
			get
			{
				return Settings.EndAllDate;
			}
		}

		public DateTime? PriorDate
		{
			get
			{
				return Settings.PriorDate;
			}
		}

		public string TaxSystem
		{
			get
			{
				// With no Country the name falls back to "VAT". Otherwise Country.TaxSystem is
				// returned as is, with no check for empty. GlobalStrings uses this value in
				// several of its texts.
				if (Settings.Country != null)
					return Settings.Country.TaxSystem;
				else
					return "VAT";
			}
		}

		public SaleRates SellingRates
		{
			get
			{
				return Settings.SellingRates;
			}
		}

		public DateFormat DateFormat
		{
			get
			{
				// Only the exact codes "M" and "Y" are recognised. Any other value, including
				// null, gives DateFormat.Default.
				if (Settings.DateFormat == "M")
					return DateFormat.MonthYear;
				else if (Settings.DateFormat == "Y")
					return DateFormat.YearMonth;
				else
					return DateFormat.Default;
			}
		}

		public string DateFormatString
		{
			get
			{
				// Order of preference: the country's own format, then the CountryDateFormat
				// setting, then the short date pattern of the current culture. Each earlier source
				// is used only when it is not null or empty.
				if (Settings.Country != null && !string.IsNullOrEmpty(Settings.Country.DateFormat))
				{
					return Settings.Country.DateFormat;
				}
				else if (string.IsNullOrEmpty(Settings.CountryDateFormat))
				{
					return System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
				}
				else
					return Settings.CountryDateFormat;
			}
		}

		public string DateTimeFormatString
		{
			get
			{
				// Appends two spaces and a 24-hour time. For example, a date pattern "dd-MM-yyyy"
				// gives "dd-MM-yyyy  HH:mm:ss".
				return Settings.Global.DateFormatString + "  HH:mm:ss";
			}
		}

		public string LocationName
		{
			get
			{
				// A Location of zero or below skips the lookup. The loop returns the name of the
				// first location whose ID matches. When no ID matches, or the Location is not
				// positive, the result is the fixed text "Invalid Location".
				if (Settings.Location > 0)
				{
					var query = from micro in Settings.InventoryLocations
								where micro.ID == Settings.Location
								select micro;

					foreach (InventoryLocation entry in query)
						return entry.Name;
				}

				return "Invalid Location";
			}
		}

		public RoundedFormats RateRoundOff
		{
			get
			{
				// Each round-off property converts its stored setting through
				// Rounding.GetRoundedFormat when read.
				return Rounding.GetRoundedFormat(Settings.RateRoundOff);
			}
		}

		public RoundedFormats TaxRoundOff
		{
			get
			{
				return Rounding.GetRoundedFormat(Settings.TaxRoundOff);
			}
		}

		public RoundedFormats DiscountRoundOff
		{
			get
			{
				return Rounding.GetRoundedFormat(Settings.DiscountRoundOff);
			}
		}

		public RoundedFormats ExchangeRoundOff
		{
			get
			{
				return Rounding.GetRoundedFormat(Settings.ExchangeRoundOff);
			}
		}

		public RoundedFormats AmountRoundOff
		{
			get
			{
				return Rounding.GetRoundedFormat(Settings.AmountRoundOff);
			}
		}

		public string TINName
		{
			get
			{
				return Settings.Country.TINName;
			}
		}

		public string TIN
		{
			get
			{
				return Settings.TIN;
			}
		}

		public string CountryTINName
		{
			get
			{
				// Falls back to "GSTIN" both when there is no Country and when the country's
				// TINName is empty.
				if (Settings.Country != null)
				{
					if (string.IsNullOrEmpty(Settings.Country.TINName))
						return "GSTIN";
					else
						return Settings.Country.TINName;
				}
				else
					return "GSTIN";
			}
		}

		public bool IsSpecialCess
		{
			get
			{
				return Settings.TaxSystem.IsSpecialCess;
			}
		}

		public string SpecialCess
		{
			get
			{
				return Settings.TaxSystem.SpecialCess;
			}
		}

		public string SpecialCessShort
		{
			get
			{
				return Settings.TaxSystem.SpecialCessShort;
			}
		}

		public string Manufacturer
		{
			get
			{
				// Only the code "M" selects "Manufacturer". Every other value, including null,
				// selects "Department". The plural below simply appends "s".
				if (Settings.Manufacturer == "M")
					return "Manufacturer";
				else
					return "Department";
			}
		}

		public string Manufacturers
		{
			get
			{
				return Manufacturer + "s";
			}
		}

		public string Delivery
		{
			get
			{
				// The singular and plural use the same test: "D" selects the delivery wording and
				// anything else the consultant wording.
				if (Settings.Delivery == "D")
					return "Delivery Person";
				else
					return "Consultant";
			}
		}

		public string Deliveries
		{
			get
			{
				if (Settings.Delivery == "D")
					return "Delivery Persons";
				else
					return "Consultants";
			}
		}

		public bool Locked
		{
			get
			{
				return Settings.Locked;
			}
		}

		public DayOfWeek Holiday
		{
			get
			{
				// The integer is cast to DayOfWeek without validation, so 0 maps to Sunday, 6 to
				// Saturday, and a value outside 0–6 becomes an undefined enum value rather than an
				// error.
				return (DayOfWeek)Settings.Holiday;
			}
		}

		public System.Collections.Generic.List<SupplyType> SupplyTypes
		{
			get
			{
				return Settings.TaxSystem.SupplyTypes;
			}
		}

		public CardBaseType CardBase
		{
			get
			{
				// Unrecognised codes, including null, fall to UsePriceCategory.
				switch (Settings.CardBase)
				{
					case "P":
						return CardBaseType.CollectPoints;
					case "D":
						return CardBaseType.AllowDiscount;
					default:
						return CardBaseType.UsePriceCategory;
				}
			}
		}

		public string TaxExpenseName
		{
			get
			{
				return Settings.TaxExpenseName;
			}
		}

		public double ToolButtonSize
		{
			get
			{
				return (double)Settings.ToolButtonSize;
			}
		}

		public string ProgramPath
		{
			get
			{
				// This is the process's current working directory, read on every call, so the
				// derived folders below follow it if it changes.
				return System.IO.Directory.GetCurrentDirectory();
			}
		}

		public string DataPath
		{
			get
			{
				// Appends a backslash subfolder. For example, a working directory "X" gives
				// "X\Data". ReturnsPath, JSONPath, PDFPath and ImagesPath are built the same way.
				return Settings.Global.ProgramPath + @"\Data";
			}
		}

		public string ReturnsPath
		{
			get
			{
				return Settings.Global.ProgramPath + @"\Returns";
			}
		}

		public string JSONPath
		{
			get
			{
				return Settings.Global.ProgramPath + @"\JSON";
			}
		}

		public string PDFPath
		{
			get
			{
				return Settings.Global.ProgramPath + @"\PDF";
			}
		}

		public string ImagesPath
		{
			get
			{
				return Settings.Global.ProgramPath + @"\Images";
			}
		}

		public string Version
		{
			get
			{
				// Joins the three product numbers with dots. For example, 3, 1 and 7 give "Version
				// 3.1.7".
				return "Version " + Settings.ProductMajor.ToString() + "." + Settings.ProductMinor.ToString() + "." + Settings.ProductRelease.ToString();
			}
		}

		public string DatabaseVersion
		{
			get
			{
				// Only major and minor come from Settings. The third part is always "1".
				return "Version " + Settings.Major.ToString() + "." + Settings.Minor.ToString() + ".1";
			}
		}

		public bool UpdateRequired
		{
			get
			{
				return Settings.UpdateRequired;
			}
		}

		public string Channel
		{
			get
			{
				// Returns non-empty text only for the WH channel. IsThrough depends on this being
				// empty for every other channel.
				if (AboutClass.Channel == Channels.WH)
					return "Northwind Channel Partners";
				else
					return "";
			}
		}

		public bool IsThrough
		{
			get
			{
				// True exactly when Channel returns its non-empty WH text.
				return !string.IsNullOrEmpty(Settings.Global.Channel);
			}
		}

		public string ChannelAddress
		{
			get
			{
				if (AboutClass.Channel == Channels.WH)
					return "www.channel-partner.example";
				else
					return "";
			}
		}

		public string ChannelLogo
		{
			get
			{
				// The WH channel gets its own image name; every other channel uses "Default.png".
				if (AboutClass.Channel == Channels.WH)
					return "WH.png";
				else
					return "Default.png";
			}
		}

		public string BlankString
		{
			get
			{
				return "";
			}
		}

		public bool DetailedError
		{
			get
			{
				return Settings.DetailedError;
			}
			// Writes straight through to Settings without raising PropertyChanged. Other bindings
			// to this property update only after NotifyChange. The other setters in this class
			// behave the same way.
			set
			{
				Settings.DetailedError = value;
			}
		}

		public int DocSelBits
		{
			get
			{
				return Settings.DocSelBits;
			}
		}

		public bool MDPrint
		{
			get
			{
				return Settings.MDPrint;
			}
			set
			{
				Settings.MDPrint = value;
			}
		}

		public bool BillDiscount
		{
			get
			{
				return Settings.BillDiscount;
			}
			set
			{
				Settings.BillDiscount = value;
			}
		}

		public BatchName BatchName
		{
			get
			{
				return (BatchName)Settings.BatchName;
			}
		}

		public Visibility ShowCharges
		{
			get
			{
				// Uses Hidden rather than Collapsed, so a hidden charges area still keeps its
				// layout space.
				if (Settings.ShowCharges)
					return Visibility.Visible;
				else
					return Visibility.Hidden;
			}
		}

		public SolidColorBrush ButtonForeground
		{
			get
			{
				return AllColors.ButtonForeground;
			}
		}

		public SolidColorBrush ButtonBackground
		{
			get
			{
				return AllColors.ButtonBackground;
			}
		}

		public SolidColorBrush BorderBrush
		{
			get
			{
				return AllColors.BorderBrush;
			}
		}

		public SolidColorBrush ButtonBorderBrush
		{
			get
			{
				return AllColors.ButtonBorderBrush;
			}
		}

		public SolidColorBrush BorderBackground
		{
			get
			{
				return AllColors.BorderBackground;
			}
		}

		public SolidColorBrush ExpanderBackground
		{
			get
			{
				return AllColors.ExpanderBackground;
			}
		}

		public SolidColorBrush SaddleBrown
		{
			get
			{
				return AllColors.SaddleBrown;
			}
		}

		public SolidColorBrush DarkSlateGray
		{
			get
			{
				return AllColors.DarkSlateGray;
			}
		}

		public SolidColorBrush WinBackground
		{
			get
			{
				return AllColors.WinBackground;
			}
		}

		public Color GhostWhite
		{
			get
			{
				return AllColors.GhostWhite;
			}
		}

		public SolidColorBrush White
		{
			get
			{
				return AllColors.White;
			}
		}

		public SolidColorBrush Black
		{
			get
			{
				return AllColors.Black;
			}
		}

		public SolidColorBrush Selected
		{
			get
			{
				return AllColors.Selected;
			}
		}

		public SolidColorBrush DisabledForeground
		{
			get
			{
				return AllColors.DisabledForeground;
			}
		}

		public SolidColorBrush DisabledBackground
		{
			get
			{
				return AllColors.DisabledBackground;
			}
		}

		public SolidColorBrush ControlForeground
		{
			get
			{
				return AllColors.ControlForeground;
			}
		}

		public SolidColorBrush ControlBackground
		{
			get
			{
				return AllColors.ControlBackground;
			}
		}

		public SolidColorBrush SelectedForeground
		{
			get
			{
				return AllColors.SelectedForeground;
			}
		}

		public SolidColorBrush SelectedBackground
		{
			get
			{
				return AllColors.SelectedBackground;
			}
		}

		public SolidColorBrush MenuBackground
		{
			get
			{
				return AllColors.MenuBackground;
			}
		}

		public SolidColorBrush ToggleBackground
		{
			get
			{
				return AllColors.ToggleBackground;
			}
		}

		public Color DocumentCaption
		{
			get
			{
				return AllColors.DocumentCaption;
			}
		}

		public SolidColorBrush ButtonSelectedBackground
		{
			get
			{
				return AllColors.ButtonSelectedBackground;
			}
		}

		public SolidColorBrush ButtonSelectedForeground
		{
			get
			{
				return AllColors.ButtonSelectedForeground;
			}
		}

		public SolidColorBrush ComboBorder
		{
			get
			{
				return AllColors.ComboBorder;
			}
		}

		public SolidColorBrush ComboBackground
		{
			get
			{
				return AllColors.ComboBackground;
			}
		}

		public SolidColorBrush ComboPopupBackground
		{
			get
			{
				return AllColors.ComboPopupBackground;
			}
		}

		public SolidColorBrush ComboForeground
		{
			get
			{
				return AllColors.ComboForeground;
			}
		}

		public SolidColorBrush ComboItemHighlight
		{
			get
			{
				return AllColors.ComboItemHighlight;
			}
		}

		public SolidColorBrush MenuItemHighlight
		{
			get
			{
				return AllColors.MenuItemHighlight;
			}
		}

		public SolidColorBrush HighlightTextBoxBrush
		{
			get
			{
				return AllColors.HighlightTextBoxBrush;
			}
		}

		public SolidColorBrush BlueHighlightBrush
		{
			get
			{
				return AllColors.BlueHighlight;
			}
		}

		public SolidColorBrush LabelBrush
		{
			get
			{
				return AllColors.LabelBrush;
			}
		}

		public SolidColorBrush GeneralHighlight
		{
			get
			{
				return AllColors.GeneralHighlight;
			}
		}

		public SolidColorBrush GoldenBrush
		{
			get
			{
				return AllColors.GoldenBrush;
			}
		}

		public SolidColorBrush SliderBackground
		{
			get
			{
				// Goes through Settings.Global to the border background brush, so the slider track
				// always matches BorderBackground.
				return Settings.Global.BorderBackground;
			}
		}

		public SolidColorBrush SliderThumbBackground
		{
			get
			{
				// In the dark theme the thumb uses the button background; otherwise it uses a
				// fixed gray brush.
				if (Settings.IsDark)
					return Settings.Global.ButtonBackground;
				else
					return Brushes.Gray;
			}
		}

		public SolidColorBrush LightDark
		{
			get
			{
				// Creates a new brush on each read, built from the GhostWhite colour.
				return new SolidColorBrush(AllColors.GhostWhite);
			}
		}

		public SolidColorBrush FullDark
		{
			get
			{
				// White in the light theme; the dark theme takes its brush from DarkTheme. The
				// shadow, icon and selection properties below switch on Settings.IsDark in the
				// same way.
				if (!Settings.IsDark)
					return Brushes.White;
				else
					return DarkTheme.FullDark;
			}
		}

		public bool IsDebug
		{
			get
			{
				return Settings.IsDebug;
			}
		}

		public string Licensee
		{
			get
			{
				return RegUser.Licensee;
			}
		}

		public bool AutoSaveParkedDocs
		{
			get
			{
				return Settings.AutoSaveParkedDocs;
			}
			set
			{
				Settings.AutoSaveParkedDocs = value;
			}
		}

		public int Salesman
		{
			get
			{
				return Settings.Salesman;
			}
			set
			{
				Settings.Salesman = value;
			}
		}

		public int Area
		{
			get
			{
				return Settings.Area;
			}
			set
			{
				Settings.Area = value;
			}
		}

		public int DeliveryPerson
		{
			get
			{
				// Maps to the Settings member spelled DelevryPerson.
				return Settings.DelevryPerson;
			}
			set
			{
				Settings.DelevryPerson = value;
			}
		}

		public bool IsCash
		{
			get
			{
				return Settings.IsCash;
			}
			set
			{
				Settings.IsCash = value;
			}
		}

		public Color ShadowColor
		{
			get
			{
				if (!Settings.IsDark)
					return Colors.Gray;
				else
					return Colors.DarkSlateGray;
			}
		}

		public Brush IconColor
		{
			get
			{
				if (!Settings.IsDark)
					return Brushes.DarkSlateGray;
				else
					return Brushes.Chocolate;
			}
		}

		public SolidColorBrush DodgerBlue
		{
			get
			{
				return Brushes.DodgerBlue;
			}
		}

		public bool ShowImages
		{
			get
			{
				return Settings.ShowImages;
			}
		}

		public bool ShowImagesInSelection
		{
			get
			{
				return Settings.ShowImagesInSelection;
			}
		}

		public Color LightShadowColor
		{
			get
			{
				if (!Settings.IsDark)
					return Colors.Beige;
				else
					return Colors.DarkSlateGray;
			}
		}

		public SolidColorBrush SelectedRowBackground
		{
			get
			{
				if (!Settings.IsDark)
					return Brushes.Gainsboro;
				else
					return DarkTheme.UltraLight;
			}
		}

		public SolidColorBrush ListBoxSelectedBackground
		{
			get
			{
				if (!Settings.IsDark)
					return Brushes.DarkSlateGray;
				else
					return DarkTheme.UltraLight;
			}
		}

		public SolidColorBrush ListBoxSelectedForeground
		{
			get
			{
				return Brushes.GhostWhite;
			}
		}

		/// <summary>
		/// Reflection lists the public properties of this class, and one event is raised per name.
		/// Because every getter reads its source again, this refreshes all bindings after Settings,
		/// permissions or theme colours change.
		/// </summary>
		public void NotifyChange()
		{
			foreach (var member in typeof(GlobalBindableProperties).GetProperties())
				NotifyPropertyChanged(member.Name);

			NotifyPropertyChanged("CountryName");
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string PropertyName)
		{
			// Does nothing when no handler is attached.
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
		}
	}

	/// <summary>
	/// Initialisers that use Settings.Global.TaxSystem run once, when the class is first used. A
	/// later change of country or tax system does not alter these texts unless they are assigned
	/// again.
	/// </summary>
	public static class GlobalStrings
	{
		public static event PropertyChangedEventHandler PropertyChanged;

		private static void NotifyPropertyChanged(string PropertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(null, new PropertyChangedEventArgs(PropertyName));
		}

		public static void NotifyChange()
		{
			// Only properties are enumerated, so QuickWarn is not announced because it is a field.
			foreach (var member in typeof(GlobalStrings).GetProperties())
				NotifyPropertyChanged(member.Name);
		}

		public static string BlankString { get; set; } = "";
		public static string ContraEntry { get; set; } = "Contra Entry";
		public static string ContraEntries { get; set; } = "Contra Entries";
		public static string TaxableAmount { get; set; } = "Amount ( Rate X Quantity ) less Discount";
		public static string TaxRates { get; set; } = Settings.Global.TaxSystem + " Rates";
		public static string TaxComponents { get; set; } = Settings.Global.TaxSystem + " Components";
		public static string TaxComponentRates { get; set; } = "Rate for " + Settings.Global.TaxSystem + " Components";
		public static string Charge { get; set; } = " is a Tax or Expense other than " + Settings.Global.TaxSystem + " or its Cess.\n" +
			"Examples can be Customs Duty, Packing Charge, Transportation Charge and similar expenses\n" +
			"that are also added to the taxable amount of " + Settings.Global.TaxSystem + ".";
		public static string Person { get; set; } = "Customer or Vendor";
		public static string People { get; set; } = "Customers or Vendors";
		public static string DefaultBatch { get; set; } = "Default Batch";
		public static string MachineTag { get; set; } = "<MACHINE>";
		public static string HashTag { get; set; } = "<HASH>";
		public static string QuickWarn = "An Account Group having sub-groups should NOT be selected as " +
			"the direct parent of an Account. You can display its amount as total in a separate row after its sub-groups. " +
			"Click on Account Groups for this option.";
		public static string CostOfSale { get; set; } = "Cost of Sale is calculated from the available Standard Cost or Purchase Price.";

		public static string SerialLegend { get; set; } = "List of Template Fields" +
			"\n\n[SEQ]   Sequential Number" +
			"\n[YYYY]  Year (4 digits)" +
			"\n[YY]    Year (2 digits)" +
			"\n[MM]    Month (2 digits)" +
			"\n[MC]    Month as a Character from A to L" +
			"\n[DD]    Date (2 digits)" +
			"\n[DOY]   Day of the Year (3 digits)" +
			"\n[WEEK]  Week of the Year (2 digits)" +
			"\n[LOC]   Location Code" +
			"\n[CODE]  Material Code" +
			"\n[MODEL] Material Model";
	}

	public class ListType
	{
		public int ID { get; set; }
		public string Type { get; set; }
		public string Name { get; set; }

		/// <summary>
		/// For each character of the code string, adds one item whose Type is that letter and whose
		/// Name comes from the chosen Lists function. ID is left at 0. For example, AddDeductTypes
		/// yields two items, "A" then "D", in string order.
		/// </summary>
		public static System.Collections.ObjectModel.ObservableCollection<ListType> GetTypeList(ListTypes Type)
		{
			System.Collections.ObjectModel.ObservableCollection<ListType> typeList = new System.Collections.ObjectModel.ObservableCollection<ListType>();
			// For a list type the switch does not handle, the string stays empty and the loop
			// never runs. The null getTypeName is then never called, and an empty collection is
			// returned.
			string ltAllTypes = "";
			System.Func<string, string> getTypeName = null;

			switch (Type)
			{
				case ListTypes.PropertyTypes:
					ltAllTypes = "TLNDC";
					getTypeName = Lists.GetPropertyType;
					break;

				case ListTypes.EntityTypes:
					ltAllTypes = "AGJWP";
					getTypeName = Lists.GetEntityType;
					break;

				case ListTypes.GSATypes:
					ltAllTypes = "GSA";
					getTypeName = Lists.GetGSAType;
					break;

				case ListTypes.ChargeBaseTypes:
					ltAllTypes = "NSUC";
					getTypeName = Lists.GetChargeBaseType;
					break;

				case ListTypes.AddDeductTypes:
					ltAllTypes = "AD";
					getTypeName = Lists.GetAddDeductType;
					break;

				case ListTypes.ValuationMethodTypes:
					ltAllTypes = "FWPSC";
					getTypeName = Lists.GetValuationMethodType;
					break;

				case ListTypes.UnitValuationMethodTypes:
					ltAllTypes = "PSC";
					getTypeName = Lists.GetUnitValuationMethodType;
					break;

				case ListTypes.GoodsTypes:
					ltAllTypes = "RSFW";
					getTypeName = Lists.GetGoodsType;
					break;

				case ListTypes.AllGoodsTypes:
					ltAllTypes = "XRSFW";
					getTypeName = Lists.GetAllGoodsType;
					break;

				case ListTypes.GoodsServiceTypes:
					ltAllTypes = "GS";
					getTypeName = Lists.GetGoodsServiceType;
					break;

				case ListTypes.MoveToTypes:
					ltAllTypes = "ONQRAD";
					getTypeName = Lists.GetMoveToType;
					break;

				case ListTypes.RoundOffTypes:
					ltAllTypes = "NCFR";
					getTypeName = Lists.GetRoundOffType;
					break;

				case ListTypes.PeriodTypes:
					ltAllTypes = "MQHY";
					getTypeName = Lists.GetPeriodType;
					break;

				case ListTypes.DateFormatType:
					ltAllTypes = "DMY";
					getTypeName = Lists.GetDateFormatType;
					break;

				case ListTypes.UserType:
					ltAllTypes = "ARIFMSW";
					getTypeName = Lists.GetUserType;
					break;
			}

			// Items keep the order of the letters in the code string.
			for (int i = 0; i < ltAllTypes.Length; i++)
			{
				typeList.Add(new ListType()
				{
					Type = ltAllTypes.Substring(i, 1),
					Name = getTypeName(ltAllTypes.Substring(i, 1))
				});
			}

			return typeList;
		}
	}
}
