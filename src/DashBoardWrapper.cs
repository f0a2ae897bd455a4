/*
 * Gives document code one interface whether it runs inside a DashBoard or a standalone window. The
 * constructor chosen fixes the mode: the DashBoard one sets IsDashBoard, and the window one
 * records the window kind instead. Each method forwards to the dashboard when there is one, and
 * otherwise falls back to the window or to the wait delegates, or does nothing.
 */
using System.Windows;
using Dorleno.Documents;

namespace Dorleno
{
    public class DashBoardWrapper
    {
        private DashBoard dashBoard;
        private Window window;
        public DocumentWindowTypes DocumentWindowType;
        public int ReturnID;
        public Window Owner => dashBoard != null ? dashBoard.FullModeWindow : window;
        public TransBox TransBox
        {
            get => dashBoard?.TransBox;
            set { if (dashBoard != null) dashBoard.TransBox = value; }
        }

        public bool IsDashBoard;
        /// <summary>
        /// Zero in window mode, since only the dashboard holds a document list.
        /// </summary>
        public int Count => IsDashBoard ? dashBoard.Documents.Count : 0;
        /// <summary>
        /// Used only in window mode; if left null, StartWait and StopWait do nothing there.
        /// </summary>
        public WaitAction StartWaitAction;
        public WaitAction StopWaitAction;

        public DashBoardWrapper(DashBoard d)
        {
            dashBoard = d;
            IsDashBoard = true;
        }

        public DashBoardWrapper(Window w, DocumentWindowTypes documentWindowType)
        {
            window = w;
            DocumentWindowType = documentWindowType;
        }

        /// <summary>
        /// In window mode the window must be a FinBoxView when DocumentWindowType says so and a
        /// GenBoxView otherwise, or the cast throws. Its box's DashBoard ReturnID is copied into
        /// Params before the window closes, and AddNewDocument and subDocument are ignored.
        /// </summary>
        public void RemoveDocument(DocumentObject doc, bool AddNewDocument = false, SubDocument subDocument = null)
        {
            if (dashBoard != null)
            {
                dashBoard.RemoveDocument(doc, AddNewDocument, subDocument);
            }
            else
            {
                if (DocumentWindowType == DocumentWindowTypes.FinBoxView)
                {
                    var finBoxView = (FinBoxView)window;
                    finBoxView.Params.ReturnID = finBoxView.FinBox.DashBoard.ReturnID;
                }
                else
                {
                    var genBoxView = (GenBoxView)window;
                    genBoxView.Params.ReturnID = genBoxView.GenBox.DashBoard.ReturnID;
                }

                window.Close();
            }
        }

        public void CloseAllPanes()
        {
            if (dashBoard != null) dashBoard.CloseAllPanes();
        }

        public void StartWait()
        {
            if (dashBoard != null)
            {
                dashBoard.FullModeWindow.StartWait();
            }
            else
            {
                if (StartWaitAction != null) StartWaitAction();
            }
        }

        public void StopWait()
        {
            if (dashBoard != null)
            {
                dashBoard.FullModeWindow.StopWait();
            }
            else
            {
                if (StopWaitAction != null) StopWaitAction();
            }
        }

        public void WriteStatusMessage(string Message)
        {
            if (dashBoard != null) dashBoard.WriteStatusMessage(Message);
        }
    }
}
