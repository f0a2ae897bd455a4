/*
 * Shows an exception to the user and turns the user's answer into an ErrorReturnResult for the
 * caller. Every call first stores the message and stack trace in ErrorStrings.LastGeneralError,
 * and also shows that text raw when Settings.Global.DetailedError is on. SQL errors with number
 * 99999 are handled by their State. Some states add a question and switch to a Yes/No prompt, and
 * a Yes answer becomes Force. Other exceptions get a plain OK dialog, unless their message equals
 * ReEnterString.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Linq;
using System.Windows;

namespace Dorleno
{
    public static class ExceptionMessage
    {  
        /// <summary>
        /// An exception whose Message equals this value is shown no dialog in the non-99999 path.
        /// The field is public and not readonly, so other code can reassign it.
        /// </summary>
        public static string ReEnterString = "Dorleno_ReEnter";
        public static ErrorReturnResult ShowError(Exception Ex, string Title)
        {
            string errorMessage = Ex.Message;
            // This is overwritten on every call, so it only holds the most recent exception.
            ErrorStrings.LastGeneralError = Ex.Message + "\n" + Ex.StackTrace;

            if (Settings.Global.DetailedError)
            {
                MessageBox.Show(ErrorStrings.LastGeneralError);
            }

           
           // These defaults (OK, Information) stay in effect for every path except the Yes/No
           // states set in the first switch below.
           MessageBoxButton mboxButton= MessageBoxButton.OK;          
            MessageBoxImage mboxImage=new MessageBoxImage();
            mboxImage = MessageBoxImage.Information;
            // Error is returned unless the second switch replaces it, so a declined prompt and an
            // ordinary failure give the same result.
            ErrorReturnResult errorReturnResult = ErrorReturnResult.Error;
            // The as cast gives null for any non-SQL exception, and both branches below test for
            // that.
            SqlException sqlException = Ex as SqlException;
         
                    

            // Only this error number has its State read as a SqlErrorState. SQL errors with any
            // other number fall to the generic data-access message.
            if (sqlException is not null && sqlException.Number == 99999)
            {
                // A state not listed here keeps the plain message with an OK button; for example,
                // GoodsOSRowDeleted is shown that way.
                switch ((SqlErrorState)sqlException.State)
                {
                    case SqlErrorState.MultipleSession:
                        errorMessage += "\nCurrently logged in from another computer\nor had an abnormal exit last time.\n\nDiscard old session and create new one ?";
                        mboxButton = MessageBoxButton.YesNo;  
                        mboxImage = MessageBoxImage.Question;
                        break;

                    case SqlErrorState.GroupWithAccounts:
                        errorMessage += "\nThis group has accounts.\n\nDelete it anyway ?";
                        mboxButton = MessageBoxButton.YesNo;
                        mboxImage = MessageBoxImage.Question;
                        break;

                    case SqlErrorState.PropertyDeleted:
                        errorMessage += "\nThis property is used.\n\nDelete it anyway ?";
                        mboxButton = MessageBoxButton.YesNo;
                        mboxImage = MessageBoxImage.Question;
                        break;
                    case SqlErrorState.GroupWithGoods:
                        errorMessage += "\nThis group has goods or services.\n\nDelete it anyway ?";
                        mboxButton = MessageBoxButton.YesNo;
                        mboxImage = MessageBoxImage.Question;
                        break;
                    case SqlErrorState.CompanyWithGoods:
                        errorMessage += "\nThis manufacturer has goods or services.\n\nDelete it anyway ?";
                        mboxButton = MessageBoxButton.YesNo;
                        mboxImage = MessageBoxImage.Question;
                        break;
                   case SqlErrorState.HSNWithGoodsAndGroups:
                        errorMessage += "\nThis HSN Code is used by goods or services or groups.\n\nDelete it anyway ?";
                        mboxButton = MessageBoxButton.YesNo;
                        mboxImage = MessageBoxImage.Question;
                        break;
                    case SqlErrorState.UQCUnit:
                        errorMessage += "\nThis UQC Code is used by Units.\n\nDelete it anyway ?";
                        mboxButton = MessageBoxButton.YesNo;
                        mboxImage = MessageBoxImage.Question;
                        break;
                }

                // The dialog is shown for every state under number 99999, including states that
                // neither switch lists.
                var result = AlertBox.MessageBoxEx( errorMessage, Title, mboxButton, mboxImage);

                // This switch must stay in step with the first one: a state given Yes/No above
                // needs a Yes case here, or the answer is ignored. Example: for GroupWithGoods,
                // clicking Yes returns Force, while clicking No leaves Error.
                switch ((SqlErrorState)sqlException.State)
                {
                    case SqlErrorState.MultipleSession:
                        if(result == MessageBoxResult.Yes)
                            errorReturnResult = ErrorReturnResult.Force;
                        break;

                    case SqlErrorState.GroupWithAccounts:                       
                        if (result == MessageBoxResult.Yes)
                            errorReturnResult = ErrorReturnResult.Force;
                        break;

                    // This state returns its own result whatever button was pressed, since its
                    // dialog only offered OK.
                    case SqlErrorState.AccountOBRowDeleted:                       
                        errorReturnResult = ErrorReturnResult.AccountOBRowDeleted; 
                        break;

                    case SqlErrorState.PropertyDeleted:                        
                        if (result == MessageBoxResult.Yes)
                            errorReturnResult = ErrorReturnResult.Force;
                        break;

                    case SqlErrorState.GroupWithGoods:
                       
                        if (result == MessageBoxResult.Yes)
                            errorReturnResult = ErrorReturnResult.Force;
                        break;

                    case SqlErrorState.CompanyWithGoods:
                        if (result == MessageBoxResult.Yes)
                            errorReturnResult = ErrorReturnResult.Force;
                        break;

                    case SqlErrorState.HSNWithGoodsAndGroups:
                        if (result == MessageBoxResult.Yes)
                            errorReturnResult = ErrorReturnResult.Force;
                        break;

                    case SqlErrorState.UQCUnit:
                        if (result == MessageBoxResult.Yes)
                            errorReturnResult = ErrorReturnResult.Force;
                        break;

                    case SqlErrorState.GoodsOSRowDeleted:                        
                        errorReturnResult = ErrorReturnResult.GoodsOSRowDeleted; 
                        break;

                    default:
                        break;
                }
            }
            else
            {
                // A message equal to ReEnterString is not shown at all, and the method returns
                // Error.
                if (Ex.Message != ReEnterString)
                {
                    if (sqlException is not null)
                    {
                        // The server's own message is replaced here by fixed text; the full
                        // details remain in LastGeneralError.
                        AlertBox.MessageBoxEx("Data access error !", Title, mboxButton, mboxImage);
                    }
                    else if (Ex is DorlenoException)
                    {
                        AlertBox.MessageBoxEx(errorMessage,  Title, mboxButton, mboxImage);
                    }
                    else
                    {
                        AlertBox.MessageBoxEx(errorMessage, Title, mboxButton, mboxImage);
                    }
                }
            }

            return errorReturnResult;
        }
    }
}
