/*
 * Reads and updates per-window flags and table captions kept in a WinProperties object on
 * Window.Tag, which SetWindowProperties attaches. When Tag is null, setters do nothing and getters
 * return false, the window title or an empty string. A Tag of any other type makes the cast throw.
 */
using System.Windows;

namespace Dorleno
{
    public static class WinExtension
    {
        public static void Invalidate(this Window win)
        {
            if (win.Tag != null)
                ((WinProperties)win.Tag).Valid = false;
        }

        public static bool IsValid(this Window win)
        {
            return win.Tag != null && ((WinProperties)win.Tag).Valid;
        }

        public static void Validate(this Window win)
        {
            if (win.Tag != null)
                ((WinProperties)win.Tag).Valid = true;
        }

        public static void SetEscaped(this Window win)
        {
            if (win.Tag != null)
                ((WinProperties)win.Tag).IsEscaped = true;
        }

        /// <summary>
        /// Once set, the escaped flag stays true, since no method here clears it.
        /// </summary>
        public static bool Escaped(this Window win)
        {
            return win.Tag != null && ((WinProperties)win.Tag).IsEscaped;
        }

        public static void SetTableCaption(this Window win, string caption)
        {
            if (win.Tag != null)
                ((WinProperties)win.Tag).Caption = caption;

        }

        public static string GetTableCaption(this Window win)
        {
            // An empty caption, not only a null Tag, also falls back to Title.
            if (win.Tag != null && !string.IsNullOrEmpty(((WinProperties)win.Tag).Caption))
                return ((WinProperties)win.Tag).Caption;
            else
                return win.Title;
        }

        public static void SetTableSubCaption(this Window win, string subCaption)
        {
            if (win.Tag != null)
                ((WinProperties)win.Tag).SubCaption = subCaption;
        }

        public static string GetTableSubCaption(this Window win)
        {
            if (win.Tag != null && !string.IsNullOrEmpty(((WinProperties)win.Tag).SubCaption))
                return ((WinProperties)win.Tag).SubCaption;
            else
                return "";
        }

    }

}
