/*
 * Turns an exception into a dialog for the user and a result code for the caller. Every call first
 * overwrites ErrorStrings.LastGeneralError with the message and stack trace. If
 * Settings.Global.DetailedError is on, it also shows that text in a box before the normal dialog.
 * A SqlException with Number 99999 carries a reason code in State: some codes ask Yes/No and map
 * Yes to Force, two codes map to their own results, and the rest fall back to Error. Other
 * exceptions get a plain OK box unless their message equals ReEnterString.
 */
using System;
using System.Windows;
using Microsoft.Data.SqlClient;
using static Dorleno.AlertBox;

namespace Dorleno
{
	public static class ExceptionMessage
	{
        /// <summary>
        /// Extension method on Exception; Title is the caption of every dialog shown here except
        /// the detailed-error box.
        /// </summary>
        public static ErrorReturnResult ShowError(this Exception Ex, string Title)
        {
            string _Message;
            MessageBoxButton _MsgButton;
            MessageBoxImage _MsgImage;
            ErrorReturnResult result;
            MessageBoxResult msg;

            _Message = Ex.Message;
            // Only the latest error is kept, since each call replaces the earlier text.
            ErrorStrings.LastGeneralError = Ex.Message + "\n" + Ex.StackTrace;

            if (Settings.Global.DetailedError)
                MessageBox.Show(ErrorStrings.LastGeneralError);

            // OK with Information is the default for every path; only the Yes/No states below
            // replace it.
            _MsgButton = MessageBoxButton.OK;
            _MsgImage = MessageBoxImage.Information;

            // Stays Error unless the second switch picks another result, so No answers and
            // unlisted states return Error.
            result = ErrorReturnResult.Error;
            // Number 99999 marks an application-raised error, and its State is cast straight to
            // SqlErrorState to pick the case.
            if (Ex is SqlException Ex1 && Ex1.Number == 99999)
            {
                switch ((SqlErrorState)Ex1.State)
                {
                    case SqlErrorState.MultipleSession:
                        _Message += "\nCurrently logged in from another computer\nor had an abnormal exit last time.\n\nDiscard old session and create new one ?";
                        _MsgButton = MessageBoxButton.YesNo;
                        _MsgImage = MessageBoxImage.Question;
                        break;
                    case SqlErrorState.GroupWithAccounts:
                        _Message += "\nThis group has accounts.\n\nDelete it anyway ?";
                        _MsgButton = MessageBoxButton.YesNo;
                        _MsgImage = MessageBoxImage.Question;
                        break;
                    case SqlErrorState.PropertyDeleted:
                        _Message += "\nThis property is used.\n\nDelete it anyway ?";
                        _MsgButton = MessageBoxButton.YesNo;
                        _MsgImage = MessageBoxImage.Question;
                        break;
                    case SqlErrorState.GroupWithGoods:
                        _Message += "\nThis group has goods or services.\n\nDelete it anyway ?";
                        _MsgButton = MessageBoxButton.YesNo;
                        _MsgImage = MessageBoxImage.Question;
                        break;
                    case SqlErrorState.CompanyWithGoods:
                        _Message += "\nThis manufacturer has goods or services.\n\nDelete it anyway ?";
                        _MsgButton = MessageBoxButton.YesNo;
                        _MsgImage = MessageBoxImage.Question;
                        break;
                    case SqlErrorState.HSNWithGoodsAndGroups:
                        _Message += "\nThis HSN Code is used by goods or services or groups.\n\nDelete it anyway ?";
                        _MsgButton = MessageBoxButton.YesNo;
                        _MsgImage = MessageBoxImage.Question;
                        break;
                    case SqlErrorState.UQCUnit:
                        _Message += "\nThis UQC Code is used by Units.\n\nDelete it anyway ?";
                        _MsgButton = MessageBoxButton.YesNo;
                        _MsgImage = MessageBoxImage.Question;
                        break;
                    // Unlisted states, including the two row-deleted states, show the server
                    // message unchanged with OK.
                    default:
                        break;
                }

                // A dialog is shown for every 99999 error, so the row-deleted states still show an
                // OK box before returning.
                msg = MessageBoxEx(_Message, Title, _MsgButton, _MsgImage, false);
                // Maps the answer to a result. For example, MultipleSession answered Yes returns
                // Force, and answered No returns Error.
                switch ((SqlErrorState)Ex1.State)
                {
                    case SqlErrorState.MultipleSession:
                        if (msg == MessageBoxResult.Yes)
                            result = ErrorReturnResult.Force;
                        break;
                    case SqlErrorState.GroupWithAccounts:
                        if (msg == MessageBoxResult.Yes)
                            result = ErrorReturnResult.Force;
                        break;
                    // Returned whichever button was pressed, since this state only ever gets an OK
                    // box.
                    case SqlErrorState.AccountOBRowDeleted:
                        result = ErrorReturnResult.AccountOBRowDeleted;
                        break;
                    case SqlErrorState.PropertyDeleted:
                        if (msg == MessageBoxResult.Yes)
                            result = ErrorReturnResult.Force;
                        break;
                    case SqlErrorState.GroupWithGoods:
                        if (msg == MessageBoxResult.Yes)
                            result = ErrorReturnResult.Force;
                        break;
                    case SqlErrorState.CompanyWithGoods:
                        if (msg == MessageBoxResult.Yes)
                            result = ErrorReturnResult.Force;
                        break;
                    case SqlErrorState.HSNWithGoodsAndGroups:
                        if (msg == MessageBoxResult.Yes)
                            result = ErrorReturnResult.Force;
                        break;
                    case SqlErrorState.UQCUnit:
                        if (msg == MessageBoxResult.Yes)
                            result = ErrorReturnResult.Force;
                        break;
                    case SqlErrorState.GoodsOSRowDeleted:
                        result = ErrorReturnResult.GoodsOSRowDeleted;
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // The comparison is exact and case-sensitive. A match shows no dialog here but
                // still returns Error, and LastGeneralError is still set.
                if (Ex.Message != ReEnterString)
                {
                    // Other SQL errors show fixed generic text instead of the server message.
                    if (Ex is SqlException)
                        MessageBoxEx("Data access error !", Title, _MsgButton, _MsgImage, false);

                    else if (Ex is DorlenoException)
                        MessageBoxEx(_Message, Title, _MsgButton, _MsgImage, false);

                    else
                        MessageBoxEx(_Message, Title, _MsgButton, _MsgImage, false);
                }
            }
            return result;
        }

        /// <summary>
        /// The text ShowError compares against to suppress its dialog. It is a public, non-readonly
        /// field, so any code can reassign it.
        /// </summary>
        public static string ReEnterString = "Dorleno_ReEnter";
    }
}
