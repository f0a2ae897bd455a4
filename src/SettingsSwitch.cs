/*
 * Turns a click on a settings button into the matching modal dialog owned by the main window, then
 * shows a WaitReadSettings dialog once the chosen action returns without throwing. The switch
 * reads settingsButton.SettingsIconType. Most cases simply create, own and show a dialog. Some
 * first require an access check, exclusive mode (obtained through Utility.GetExclusiveMode and
 * read back from Settings.Global.IsExclusive) or a Yes/No confirmation. The button's Text serves
 * as the title for those checks and messages. Any exception raised inside the switch or by the
 * wait dialog is reported through ExceptionMessage.ShowError instead of propagating.
 */
using System;
using System.Windows;
using Dorleno.Communication;
using Dorleno.Configuration;
using Dorleno.CountryState;
using Dorleno.Documents;
using Dorleno.Goods;
using Dorleno.Imports;
using Dorleno.Locations;
using Dorleno.Miscellaneous;
using Dorleno.OtherReports;
using Dorleno.PaymentTerm;
using Dorleno.Printing;
using Dorleno.PropertySystem;
using Dorleno.Salesman;
using Dorleno.TaxationClasses;
using Dorleno.Transporter;
using Dorleno.Users;

namespace Dorleno;

public static class SettingsSwitch
{
	/// <summary>
	/// A null settingsButton fails inside the try when SettingsIconType is read, and is reported
	/// like any other error.
	/// </summary>
	public static void RunSettings(SettingsButton settingsButton, Window mainWindow)
	{
		// This call sits before the try block, so an exception from UpdateNotice reaches the
		// caller and no dialog opens.
		Utility.UpdateNotice();
		try
		{
			// A value with no matching case opens no dialog but still reaches the WaitReadSettings
			// step after the switch.
			switch (settingsButton.SettingsIconType)
			{
				// Each braced case has its own scope. This is required where a name is reused,
				// such as sett in Schemes and CategorySchemes or salArea in Salesman and Route,
				// because switch sections otherwise share one scope.
				case SettingsIconType.ChangeGroup:
                {
	                GroupingSystem account = new GroupingSystem();
	                // Owner is set before ShowDialog so the modal dialog stays above the main
	                // window; ShowDialog blocks until the dialog closes, so the wait step after
	                // the switch runs only afterwards.
	                account.Owner = mainWindow;
	                account.ShowDialog();
	                break;
                }
				case SettingsIconType.PropertySystem:
                {
	                PropertySet goodsSet = new PropertySet();
	                goodsSet.Owner = mainWindow;
	                goodsSet.ShowDialog();
	                break;
                }
				case SettingsIconType.HSN:
                {
	                HSN hsnCodes = new HSN();
	                hsnCodes.Owner = mainWindow;
	                hsnCodes.ShowDialog();
	                break;
                }
				case SettingsIconType.UQC:
                {
	                UQC uQCCodes = new UQC();
	                uQCCodes.Owner = mainWindow;
	                uQCCodes.ShowDialog();
	                break;
                }
				case SettingsIconType.Unit:
                {
	                Unit unit = new Unit();
	                unit.Owner = mainWindow;
	                unit.ShowDialog();
	                break;
                }
				case SettingsIconType.PCT:
                {
	                PCT pCT = new PCT();
	                pCT.Owner = mainWindow;
	                pCT.ShowDialog();
	                break;
                }
				case SettingsIconType.PriceCategory:
                {
	                Goods.PriceCategory res = new Goods.PriceCategory();
	                res.Owner = mainWindow;
	                res.ShowDialog();
	                break;
                }
				case SettingsIconType.AccountSet:
                {
	                AccountSet accountSet = new AccountSet();
	                accountSet.Owner = mainWindow;
	                accountSet.ShowDialog();
	                break;
                }
				case SettingsIconType.GoodsDefaults:
                {
	                GoodsSettings goodsSett = new GoodsSettings();
	                goodsSett.Owner = mainWindow;
	                goodsSett.ShowDialog();
	                break;
                }
				case SettingsIconType.Attributes:
                {
	                Attributes fixedAttr = new Attributes();
	                fixedAttr.Owner = mainWindow;
	                fixedAttr.ShowDialog();
	                break;
                }
				case SettingsIconType.Locations:
                {
	                Location location = new Location();
	                location.Owner = mainWindow;
	                location.ShowDialog();
	                break;
                }
				case SettingsIconType.Taxation:
                {
	                // GetExclusiveMode is called first and its outcome is read back from
	                // Settings.Global.IsExclusive; when that flag is false, the case ends with no
	                // dialog and no message from this code.
	                Utility.GetExclusiveMode(settingsButton.Text, mainWindow);
	                if (Settings.Global.IsExclusive)
	                {
		                TaxSettings taxSettings = new TaxSettings();
		                taxSettings.Owner = mainWindow;
		                taxSettings.ShowDialog();
	                }
	                break;
                }
				case SettingsIconType.CountryState:
                {
	                Countries states = new Countries();
	                states.Owner = mainWindow;
	                states.ShowDialog();
	                break;
                }
				case SettingsIconType.Narration:
                {
	                Narrations narration = new Narrations();
	                narration.Owner = mainWindow;
	                narration.ShowDialog();
	                break;
                }
				case SettingsIconType.Series:
                {
	                Series serSettings = new Series();
	                serSettings.Owner = mainWindow;
	                serSettings.ShowDialog();
	                break;
                }
				// This case has no braces, so setStates lives in the switch-wide scope, which
				// compiles only because no other case declares that name; it uses the same
				// exclusive-mode gate as Taxation.
				case SettingsIconType.EWAY:
					Utility.GetExclusiveMode(settingsButton.Text, mainWindow);
					if (Settings.Global.IsExclusive)
					{
						EWAYSettings setStates = new EWAYSettings();
						setStates.Owner = mainWindow;
						setStates.ShowDialog();
					}
					break;
				case SettingsIconType.DocNames:
                {
	                DocumentNames docSettings = new DocumentNames();
	                docSettings.Owner = mainWindow;
	                docSettings.ShowDialog();
	                break;
                }
				case SettingsIconType.Subdocument:
                {
	                Subdocuments miscSet = new Subdocuments();
	                miscSet.Owner = mainWindow;
	                miscSet.ShowDialog();
	                break;
                }
				case SettingsIconType.PointsCard:
                {
	                PointsCardSettings settSet = new PointsCardSettings();
	                settSet.Owner = mainWindow;
	                settSet.ShowDialog();
	                break;
                }
				case SettingsIconType.Payments:
                {
	                // Inside namespace Dorleno, a bare PaymentTerm would resolve to the
	                // Dorleno.PaymentTerm namespace, so the class is written with its namespace
	                // prefix.
	                PaymentTerm.PaymentTerm docSet = new PaymentTerm.PaymentTerm();
	                docSet.Owner = mainWindow;
	                docSet.ShowDialog();
	                break;
                }

				case SettingsIconType.Movement:
                {
	                Movements movement = new Movements();
	                movement.Owner = mainWindow;
	                movement.ShowDialog();
	                break;
                }

				case SettingsIconType.Transporter:
                {
	                Tranporters transporter = new Tranporters();
	                transporter.Owner = mainWindow;
	                transporter.ShowDialog();
	                break;
                }
				case SettingsIconType.ShippingMethod:
                {
	                ShippingMethods shipMethod = new ShippingMethods();
	                shipMethod.Owner = mainWindow;
	                shipMethod.ShowDialog();
	                break;
                }
				case SettingsIconType.Schemes:
                {
	                Schemes sett = new Schemes();
	                sett.Owner = mainWindow;
	                sett.ShowDialog();
	                break;
                }
				case SettingsIconType.CategorySchemes:
                {
	                CategorySchemes sett = new CategorySchemes();
	                sett.Owner = mainWindow;
	                sett.ShowDialog();
	                break;
                }
				case SettingsIconType.Salesman:
                {
	                SalesmanArea salArea = new SalesmanArea();
	                // Salesman and Route open the same SalesmanArea dialog and differ only in
	                // AreaSalesman, which must be set before the modal ShowDialog call.
	                salArea.AreaSalesman = AreaSalesman.Salesman;
	                salArea.Owner = mainWindow;
	                salArea.ShowDialog();
	                break;
                }
				case SettingsIconType.Route:
                {
	                SalesmanArea salArea = new SalesmanArea();
	                salArea.AreaSalesman = AreaSalesman.Area;
	                salArea.Owner = mainWindow;
	                salArea.ShowDialog();
	                break;
                }
				case SettingsIconType.FontsizeColors:
                {
	                Appearance appearance = new Appearance();
	                appearance.Owner = mainWindow;
	                appearance.ShowDialog();
	                break;
                }
				case SettingsIconType.Image:
                {
	                Images images = new Images();
	                images.Owner = mainWindow;
	                images.ShowDialog();
	                break;
                }
				case SettingsIconType.Print:
                {
	                PrintCodes printSet = new PrintCodes();
	                printSet.Owner = mainWindow;
	                printSet.ShowDialog();
	                break;
                }
				case SettingsIconType.Designer:
					// Designer needs the DesignDocument permission, while AccessControl and
					// DeleteTrans below need the Administrator flag; each denial shows an
					// information box instead of a dialog.
					if (AccessControl.HasPermission(AccessEntity.General, AccessToken.DesignDocument))
					{
						DocumentDesigner docDesigner = new DocumentDesigner();
						docDesigner.Owner = mainWindow;
						docDesigner.ShowDialog();
					}
					else
					{
						// The message and caption both reuse settingsButton.Text, so the box names
						// whichever button was pressed.
						MessageBox.Show("Access denied !" + "\n\nAccess to" + "\n" + settingsButton.Text + "\nis restricted !", settingsButton.Text, MessageBoxButton.OK, MessageBoxImage.Information);
					}
					break;
				case SettingsIconType.AccessControl:
					if (AccessControl.Administrator)
					{
						UsersList usersList = new UsersList();
						usersList.Owner = mainWindow;
						usersList.ShowDialog();
					}
					else
					{
						MessageBox.Show("Access denied !" + "\n\nAccess to" + "\n" + settingsButton.Text + "\nis restricted to the Administrator.", settingsButton.Text, MessageBoxButton.OK, MessageBoxImage.Information);
					}
					break;
				case SettingsIconType.Organization:
                {
	                CompanyInformation orgInfo = new CompanyInformation();
	                orgInfo.Owner = mainWindow;
	                orgInfo.ShowDialog();
	                break;
                }
				// Opens no dialog. The cast throws InvalidCastException if mainWindow is not a
				// FullMode, and the catch below reports it.
				case SettingsIconType.Today:
	                ((FullMode)mainWindow).SetToday(false);
	                break;
				case SettingsIconType.NewYear:
					// The new-year dialog opens only in exclusive mode, checked the same way as
					// Taxation.
					Utility.GetExclusiveMode(settingsButton.Text, mainWindow);
					if (Settings.Global.IsExclusive)
					{
						NewYear newYear = new NewYear();
						newYear.Owner = mainWindow;
						newYear.ShowDialog();
					}
					break;
				case SettingsIconType.General:
                {
	                GeneralSettings genSett = new GeneralSettings();
	                genSett.Owner = mainWindow;
	                genSett.ShowDialog();
	                break;
                }
				case SettingsIconType.DeleteTrans:
					// Administrator rights are checked before exclusive mode, so a
					// non-administrator is refused without GetExclusiveMode ever being called; an
					// administrator still needs exclusive mode to reach RemoveDTrans.
					if (AccessControl.Administrator)
					{
						Utility.GetExclusiveMode(settingsButton.Text, mainWindow);
						if (Settings.Global.IsExclusive)
						{
							RemoveDTrans remDTrans = new RemoveDTrans();
							remDTrans.Owner = mainWindow;
							remDTrans.ShowDialog();
						}
					}
					else
					{
						MessageBox.Show("Access denied !" + "\n\nAccess to" + "\n" + settingsButton.Text + "\nis restricted to the Administrator.", settingsButton.Text, MessageBoxButton.OK, MessageBoxImage.Information);
					}
					break;
				case SettingsIconType.NoteReason:
                {
	                DCNoteReasons dcReasons = new DCNoteReasons();
	                dcReasons.Owner = mainWindow;
	                dcReasons.ShowDialog();
	                break;
                }
				case SettingsIconType.InvoiceType:
                {
	                InvoiceTypes invType = new InvoiceTypes();
	                invType.Owner = mainWindow;
	                invType.ShowDialog();
	                break;
                }
				case SettingsIconType.Despatch:
                {
	                Despatches despatch = new Despatches();
	                despatch.Owner = mainWindow;
	                despatch.ShowDialog();
	                break;
                }
				case SettingsIconType.Email:
                {
	                EmailSettings emailSettings = new EmailSettings();
	                emailSettings.Owner = mainWindow;
	                emailSettings.ShowDialog();
	                break;
                }
				case SettingsIconType.PayModes:
                {
	                PaymentModes payModes = new PaymentModes();
	                payModes.Owner = mainWindow;
	                payModes.ShowDialog();
	                break;
                }
				case SettingsIconType.Import:
					Utility.GetExclusiveMode(settingsButton.Text, mainWindow);
					// The && short-circuits, so the backup prompt appears only when exclusive mode
					// is held, and the import opens only on Yes; choosing No or closing the box
					// ends the case. The stock, account, batch and journal imports follow this
					// same pattern.
					if (Settings.Global.IsExclusive && AlertBox.MessageBoxEx("Please take enough backups before proceeding.\nProceed ?", "Import Items", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						GoodsIMP goodsImp = new GoodsIMP();
						goodsImp.Owner = mainWindow;
						goodsImp.ShowDialog();
					}
					break;
				case SettingsIconType.StockImport:
					Utility.GetExclusiveMode(settingsButton.Text, mainWindow);
					if (Settings.Global.IsExclusive && AlertBox.MessageBoxEx("Please take enough backups before proceeding.\nProceed ?", "Import Opening Stock", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						StockImport stockImp = new StockImport();
						stockImp.Owner = mainWindow;
						stockImp.ShowDialog();
					}
					break;
				case SettingsIconType.AccountImport:
					Utility.GetExclusiveMode(settingsButton.Text, mainWindow);
					if (Settings.Global.IsExclusive && AlertBox.MessageBoxEx("Please take enough backups before proceeding.\nProceed ?", "Import Accounts", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						AccountsIMP accountImp = new AccountsIMP();
						accountImp.Owner = mainWindow;
						accountImp.ShowDialog();
					}
					break;
				case SettingsIconType.TransImport:
					// Transaction import is the one import without an exclusive-mode check; only
					// this confirmation guards it.
					if (AlertBox.MessageBoxEx("Please use this feature\nonly when there is less workload\nfor the databse server in a multi-user environment.\n\nAre you sure you want to proceed ?", "Import Transactions", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						TransImport transImport = new TransImport();
						transImport.Owner = mainWindow;
						transImport.ShowDialog();
					}
					break;
				case SettingsIconType.Net:
                {
	                ManageOnline manageOnline = new ManageOnline();
	                manageOnline.Owner = mainWindow;
	                manageOnline.ShowDialog();
	                break;
                }
				case SettingsIconType.Activation:
                {
	                LeadActivation leadActivation = new LeadActivation();
	                leadActivation.Owner = mainWindow;
	                leadActivation.ShowDialog();
	                break;
                }
				case SettingsIconType.BatchImport:
					Utility.GetExclusiveMode(settingsButton.Text, mainWindow);
					if (Settings.Global.IsExclusive && AlertBox.MessageBoxEx("Please take enough backups before proceeding.\nProceed ?", "Import Batches", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						ImportBatch importBatch = new ImportBatch();
						importBatch.Owner = mainWindow;
						importBatch.ShowDialog();
					}
					break;
				case SettingsIconType.Document:
                {
	                DocConnection documentConnection = new DocConnection();
	                documentConnection.Owner = mainWindow;
	                documentConnection.ShowDialog();
	                break;
                }
				case SettingsIconType.Local:
                {
	                CultureSetting cultureSetting = new CultureSetting();
	                cultureSetting.Owner = mainWindow;
	                cultureSetting.ShowDialog();
	                break;
                }
				case SettingsIconType.AutoGen:
                {
	                AutoGenNumber autoGenNumber = new AutoGenNumber();
	                autoGenNumber.Owner = mainWindow;
	                autoGenNumber.ShowDialog();
	                break;
                }
				case SettingsIconType.JournalImport:
					// Journal import uses the same exclusive-mode and backup-prompt gate as the
					// item, stock, account and batch imports.
					Utility.GetExclusiveMode(settingsButton.Text, mainWindow);
					if (Settings.Global.IsExclusive && AlertBox.MessageBoxEx("Please take enough backups before proceeding.\nProceed ?", "Import Journals", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						JournalImport JournalImp = new JournalImport();
						JournalImp.Owner = mainWindow;
						JournalImp.ShowDialog();
					}
					break;
				case SettingsIconType.TaxSlab:
                {
	                TaxSlabs taxSettings = new TaxSlabs();
	                taxSettings.Owner = mainWindow;
	                taxSettings.ShowDialog();
	                break;
                }
				case SettingsIconType.Budgets:
                {
	                Budgets budget = new Budgets();
	                budget.Owner = mainWindow;
	                budget.ShowDialog();
	                break;
                }
				case SettingsIconType.Warehouse:
                {
	                WarehouseSettings warehouse = new WarehouseSettings();
	                warehouse.Owner = mainWindow;
	                warehouse.ShowDialog();
	                break;
				}
				case SettingsIconType.RFID:
                {
	                RFIDSettings settingsRFID = new RFIDSettings();
	                settingsRFID.Owner = mainWindow;
	                settingsRFID.ShowDialog();
	                break;
                }
			}
			// This dialog is shown after every case that completes without throwing, including
			// denied, cancelled and unmatched ones and the Today case.
			var waiter = new WaitReadSettings();
			waiter.Owner = mainWindow;
            waiter.ShowDialog();
		}
		catch (Exception error)
		{
			// Exceptions from dialog construction, ShowDialog, the FullMode cast and the wait
			// dialog all land here; when a case throws, the wait dialog is skipped for that click.
			ExceptionMessage.ShowError(error, "Error");
		}
	}
}
