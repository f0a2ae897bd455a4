/*
 * Maps a toolbar button's IconType to an action on the main window. Several cases open a modal
 * list or lock dialog owned by that window; the rest call methods on mainWindow cast to FullMode.
 * Exceptions, including InvalidCastException when mainWindow is not a FullMode, are reported
 * through ExceptionMessage.ShowError.
 */
using System;
using System.Windows;
using Dorleno.Accounts;
using Dorleno.Goods;

namespace Dorleno;

public static class ToolBarSwitch
{
	public static void RunToolBarCommand(ToolButton toolButton, Window mainWindow)
	{
		try
		{
			switch (toolButton.IconType)
			{
				case IconType.Settings:
					((FullMode)mainWindow).RefreshSettings();
					break;
				case IconType.Key:
				{
					ScreenLock screenLock = new ScreenLock();
					screenLock.Owner = mainWindow;
					screenLock.ShowDialog();
					break;
				}
				case IconType.Account:
				{
					AccountList accountList = new AccountList();
					accountList.Owner = mainWindow;
					accountList.ShowDialog();
					break;
				}
				case IconType.Goods:
				{
					GoodsList goodsList = new GoodsList();
					goodsList.Owner = mainWindow;
					goodsList.ShowDialog();
					break;
				}
				case IconType.PriceList:
				{
					GoodsRates goodsRates = new GoodsRates();
					goodsRates.Owner = mainWindow;
					goodsRates.ShowDialog();
					break;
				}
				case IconType.Exclusive:
					((FullMode)mainWindow).SelectMode();
					break;
				case IconType.FinYear:
					// Without the FinYear permission, the click does nothing and shows no message.
					if (AccessControl.HasPermission(AccessEntity.General, AccessToken.FinYear))
					{
						((FullMode)mainWindow).SelectFinYear();
					}
					break;
				// Contra entry and receipt both pass REC and differ only in the boolean argument.
				case IconType.ContraEntry:
					((FullMode)mainWindow).SelectTransactions("REC", true);
					break;
				case IconType.Receipt:
					((FullMode)mainWindow).SelectTransactions("REC", false);
					break;
				case IconType.Payment:
					((FullMode)mainWindow).SelectTransactions("PAY", false);
					break;
				case IconType.Journal:
					((FullMode)mainWindow).SelectTransactions("JOU", false);
					break;
				case IconType.Purchase:
					((FullMode)mainWindow).SelectTransactions("SUI", false);
					break;
				case IconType.Sales:
					((FullMode)mainWindow).SelectTransactions("SUO", false);
					break;
			}
		}
		catch (Exception error)
		{
			ExceptionMessage.ShowError(error, "Error");
		}
	}
}
