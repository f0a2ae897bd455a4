/*
 * Opens the entry form for a document after checking the user's permission for that document type.
 * Payment, Receipt and Journal types open the financial dialog, InventoryJournal opens nothing,
 * and every other type opens the general dialog. Each dialog is modal, so the ReturnID it leaves
 * in its parameters is read only after it closes. A denied permission, an error or an
 * InventoryJournal returns 0.
 */
using Dorleno.Documents;
using System;
using System.Windows;

namespace Dorleno
{
    public static class DocumentView
    {
        /// <summary>
        /// Method to open a document form
        /// </summary>
        /// <param name="document">Document Object</param>
        /// <param name="documentClass">Document Class</param>
        /// <param name="ID">Document open ID</param>
        /// <param name="window">Link to Current Form</param>
        /// <param name="IsViewMode">True if we are opening as view only</param>
        /// <returns>Last Open Document ID</returns>
        public static int ViewDocument(Document document, DocumentClass documentClass, int ID, Window window, bool IsViewMode = true)
        {
            int ReturnValue = 0;

            try
            {
                // The DocumentType value is converted to AccessToken by its underlying number, so
                // the two enums must line up for the check to test the right permission.
                if (!AccessControl.HasPermission(AccessEntity.Document, (AccessToken) document.DocumentType))
                {
                    throw new DorlenoException("Access denied !");
                }

                switch (document.DocumentType)
                {
                    case DocumentType.Payment:
                    case DocumentType.Receipt:
                    case DocumentType.Journal:
                        FinBoxParams F = new FinBoxParams(ID, document, documentClass, IsViewMode);
                        FinBoxView FinBox = new FinBoxView { Params = F, Owner = window };
                        FinBox.ShowDialog();
                        // ShowDialog blocks until the form closes, so ReturnID holds whatever the
                        // form set before closing.
                        ReturnValue = FinBox.Params.ReturnID;

                        break;

                    case DocumentType.InventoryJournal:
                        // No form opens for this type, so ReturnValue stays 0.
                        break;

                    default:
                        GenBoxParams G = new GenBoxParams(ID, document, documentClass, IsViewMode);
                        GenBoxView GenBox = new GenBoxView { Params = G, Owner = window };
                        GenBox.ShowDialog();
                        ReturnValue = GenBox.Params.ReturnID;

                        break;
                }
            }
            catch (System.Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Transaction");
            }

            return ReturnValue;
        }
    }
}
