/*
 * Per-window state held in Window.Tag; Valid starts true and IsEscaped false.
 */
using System.Windows;

namespace Dorleno
{
    public class WinProperties
    {
        public bool IsEscaped = false;
        public bool Valid = true;
        public string Caption = "";
        public string SubCaption = "";
    }
}
