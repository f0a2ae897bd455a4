/*
 * Collects the last recorded errors from this class, DGrid and PropertyGrid, and lets the user
 * save them to a text file. GetAllErrors includes only non-empty messages, each under a fixed key.
 * SaveAllErrors asks for a folder and name through a FileFolder dialog and writes each key,
 * followed by its message on the next line. It then reports success, an empty set or any exception
 * in a message box.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;

using Dorleno.Miscellaneous;

namespace Dorleno
{
    public static class ErrorStrings
    {
        public static string DataReadError = "Could not read data !";
        /// <summary>
        /// Holds a single message, and empty means none is recorded.
        /// </summary>
        public static string LastGeneralError = "";

        public static Dictionary<string, string> GetAllErrors()
        {
            Dictionary<string, string> Errors = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(LastGeneralError))
                Errors.Add("General", LastGeneralError);

            if (!string.IsNullOrEmpty(DGrid.LastSQLError))
                Errors.Add("Grid_SQL", DGrid.LastSQLError);

            if (!string.IsNullOrEmpty(PropertyGrid.LastXMLError))
                Errors.Add("Property_XML", PropertyGrid.LastXMLError);

            return Errors;
        }

        public static void SaveAllErrors()
        {
            Dictionary<string, string> Errors = GetAllErrors();

            if (Errors.Count > 0)
            {
                try
                {
                    Printer.CheckDataPath();

                    FileFolder fF = new FileFolder();

                    fF.FileName = "Errors";
                    fF.ShowDialog();

                    if (!fF.IsCancelled)
                    {
                        // Built from the dialog's folder and file name, e.g. folder Logs and name
                        // Errors give Logs\Errors.TXT. The name may have been changed in the
                        // dialog.
                        string FileName = fF.FolderName + "\\" + fF.FileName + ".TXT";

                        if (System.IO.File.Exists(FileName))
                            System.IO.File.Delete(FileName);

                        StringBuilder S = new StringBuilder();

                        foreach (KeyValuePair<string, string> Error in Errors)
                        {
                            S.AppendLine(Error.Key);
                            S.AppendLine(Error.Value);
                        }

                        System.IO.File.WriteAllText(FileName, S.ToString());

                        AlertBox.MessageBoxEx("Saved errors to file\n" + FileName, "Errors", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                catch (Exception ex)
                {
                    // Failures in the path check, the dialog or the file write are shown to the
                    // user instead of propagating.
                    ExceptionMessage.ShowError(ex, "Errors");
                }
            }
            else
                AlertBox.MessageBoxEx("No errors found in the current session !", "Errors", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
