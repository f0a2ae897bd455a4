using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
namespace Dorleno
{
    /// <summary>
    /// Markup extension that reads a grid color setting
    /// </summary>
    internal class DGridSetting : MarkupExtension
    {
        /// <summary>
        /// Name of the color property
        /// </summary>
        public string FieldName
        {
            get { return fieldName; }
            set { fieldName = value; }
        }

        private string fieldName = "";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Field">Name of the color property</param>
        public DGridSetting(string Field)
        {
            fieldName = Field;
        }

        /// <summary>
        /// Return the value of the color property
        /// </summary>
        /// <param name="serviceProvider">Service provider</param>
        /// <returns>Value of the property</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return typeof(DGridColors).GetProperty(FieldName).GetValue(null);
        }
    }

    /// <summary>
    /// Searching Keys Converter Class
    /// </summary>
    public static class DGridKeyConverter
    {
        /// <summary>
        /// List of Text Keys
        /// </summary>
        public static List<Key> TextKeys = new List<Key>() {
            Key.A,Key.B,Key.C,Key.D,Key.E,Key.F,Key.G,Key.H,
            Key.I,Key.J,Key.K,Key.L,Key.M,Key.N,Key.O,Key.P,
            Key.Q,Key.R,Key.S,Key.T,Key.U,Key.V,Key.W,Key.X,
            Key.Y,Key.Z};

        /// <summary>
        /// List of Number Keys
        /// </summary>
        public static List<Key> NumberKeys = new List<Key>() {
            Key.D0,Key.D1,Key.D2,Key.D3,Key.D4,Key.D5,Key.D6,
            Key.D7,Key.D8,Key.D9};

        /// <summary>
        /// List of Num Pad Number Keys
        /// </summary>
        public static List<Key> NumPadNumberKeys = new List<Key>() {
            Key.NumPad0,Key.NumPad1,Key.NumPad2,Key.NumPad3,Key.NumPad4,
            Key.NumPad5,Key.NumPad6,Key.NumPad7,Key.NumPad8,Key.NumPad9};

        /// <summary>
        /// List of Special Character Keys
        /// </summary>
        public static List<Key> SpecialCharKeys = new List<Key>() {
            Key.OemTilde,Key.OemMinus,Key.OemPlus,
            Key.OemOpenBrackets,Key.OemCloseBrackets,Key.Oem5,
            Key.OemSemicolon,Key.OemQuotes,Key.OemComma,
            Key.OemPeriod,Key.Oem2 };

        /// <summary>
        /// Array of Special Character
        /// </summary>
        public static string[] SpecialChars = new string[] {
            "`","-","=","[","]","\\",";","'",",",".","/" };

        /// <summary>
        /// List of Special Keys
        /// </summary>
        public static List<Key> SpecialKeys = new List<Key>() {
            Key.Space,
            Key.PageUp,Key.Prior,Key.PageDown,Key.Next,Key.End,Key.Home,Key.Left,Key.Up,Key.Right,Key.Down,Key.Insert,Key.Delete,
            Key.Multiply,Key.Add,Key.Subtract,Key.Divide,Key.Decimal};

        /// <summary>
        /// Array of Special Key Character
        /// </summary>
        public static string[] SpecialKeyChars = new String[] {
            " ",
            Environment.NewLine + (char)2,Environment.NewLine + (char)2,Environment.NewLine + (char)3,Environment.NewLine + (char)3,Environment.NewLine + (char)5,Environment.NewLine,Environment.NewLine + (char)4,Environment.NewLine + (char)1,Environment.NewLine + (char)6,Environment.NewLine + (char)7,Environment.NewLine + (char)27,Environment.NewLine + (char)29,
            "*","+","-","/","."};

        /// <summary>
        /// List of Special Shift Keys
        /// </summary>
        public static List<Key> SpecialShiftKeys = new List<Key>() {
            Key.Add,Key.D0,Key.D1,Key.D2,Key.D3,Key.D4,Key.D5,Key.D6,
            Key.D7,Key.D8,Key.D9,
            Key.OemTilde,Key.OemMinus,Key.OemPlus,
            Key.OemOpenBrackets,Key.OemCloseBrackets,Key.Oem5,
            Key.OemSemicolon,Key.OemQuotes,Key.OemComma,
            Key.OemPeriod,Key.Oem2};

        /// <summary>
        /// Array of Special Shift Key Character
        /// </summary>
        public static string[] SpecialShiftKeyChars = new String[] {
            "=",
            ")","!","@","#","$","%","^","&","*","(",
            "~","_","+","{","}","|",":","\"","<",">","?" };

        /// <summary>
        /// Convert the Special Key
        /// </summary>
        /// <param name="key">key to convert</param>
        /// <param name="Character">character of key</param>
        /// <returns>Return true if convert success</returns>
        public static bool SpecialKey(Key key, out string Character)
        {
            bool Success = false;
            Character = null;

            if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                for (int i = 0; i < SpecialShiftKeys.Count; i++)
                    if (SpecialShiftKeys[i] == key)
                    {
                        Character = SpecialShiftKeyChars[i];
                        Success = true;
                        break;
                    }
            if (!Success)
                for (int i = 0; i < SpecialKeys.Count; i++)
                    if (SpecialKeys[i] == key)
                    {
                        Character = SpecialKeyChars[i];
                        Success = true;
                        break;
                    }
            return Success;
        }

        /// <summary>
        /// Convert key
        /// </summary>
        /// <param name="key">Key to convert</param>
        /// <param name="Character">Converted key</param>
        /// <returns>Return true if convert success</returns>
        public static bool ConvertKey(Key key, out string Character)
        {
            bool Success = false;
            Character = null;

            if (SpecialKey(key, out Character))
                return true;
            
                if (TextKeys.Contains(key))
                {
                    Character = key.ToString();
                    Success = true;
                }
                if (NumberKeys.Contains(key))
                {
                    Character = NumberKeys.IndexOf(key).ToString();
                    Success = true;
                }
                if (NumPadNumberKeys.Contains(key))
                {
                    Character = NumPadNumberKeys.IndexOf(key).ToString();
                    Success = true;
                }
                if (SpecialCharKeys.Contains(key))
                {
                    Character = SpecialChars[SpecialCharKeys.IndexOf(key)];
                    Success = true;
                }
            
            return Success;
        }
    }

    /// <summary>
    /// Counter Class
    /// </summary>
    public class DGridCounter
    {
        /// <summary>
        /// Counter Property
        /// </summary>
        public int Counter = 0;

        /// <summary>
        /// Completed Property
        /// </summary>
        public int Completed = 0;
    }

    /// <summary>
    /// Textbox for Edit
    /// </summary>
    public class DGridEditTextBox : TextBox
    {
        /// <summary>
        /// Grid property
        /// </summary>
        public DGrid Grid;

        /// <summary>
        /// Last Key Press in Textbox
        /// </summary>
        public Key LastKey = Key.Enter;
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dGrid">Grid object</param>
        public DGridEditTextBox(DGrid dGrid)
        {
            // Common Properties
            Grid = dGrid;
            IsTabStop = false;
            Visibility = Visibility.Collapsed;
            Canvas.SetZIndex(this, 1);
            // Setup Events Handlers
            PreviewKeyDown += DGridEditTextBox_PreviewKeyDown;
            LostFocus += DGridEditTextBox_LostFocus;
        }

        /// <summary>
        /// LostFocus event handler
        /// </summary>
        /// <param name="sender">Object who raise the event</param>
        /// <param name="e">Event parameters</param>
        private void DGridEditTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Grid.RemoveEditMode(DGridEditBoxType.TextBox);
        }

        /// <summary>
        /// PreviewKeyDown event handler
        /// </summary>
        /// <param name="sender">Object who raise the events</param>
        /// <param name="e">Key Event parameters</param>
        private void DGridEditTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (DGrid.EnterEscapeKeys.Contains(e.Key))//如果是回车键
            {
                LastKey = e.Key;
                Grid.Focus();
                e.Handled = true; //会屏蔽 回车等动作
            }
        } 
    }

    /// <summary>
    /// Textbox for Numbers
    /// </summary>
    public class DGridEditNumberBox : NumberBox
    {
        /// <summary>
        /// Grid property
        /// </summary>
        public DGrid Grid;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dGrid">Grid object</param>
        public DGridEditNumberBox(DGrid dGrid)
        {
            // Common Properties
            Grid = dGrid;
            IsTabStop = false;
            Visibility = Visibility.Collapsed;
            Canvas.SetZIndex(this, 1);
        }
    }

    /// <summary>
    /// Combo Box for Edit
    /// </summary>
    public class DGridEditComboBox : ComboBox
    {
        /// <summary>
        /// Grid object
        /// </summary>
        public DGrid Grid;

        /// <summary>
        /// Last key press inside Combobox
        /// </summary>
        public Key LastKey = Key.Enter;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dGrid">Grid object</param>
        public DGridEditComboBox(DGrid dGrid)
        {
            // Common Properties
            Grid = dGrid;
            IsTabStop = false;
            Visibility = Visibility.Collapsed;
            Canvas.SetZIndex(this, 1);
            Padding = new Thickness(1);
            // Setup Event Handler
            PreviewKeyDown += DGridEditComboBox_PreviewKeyDown;
            LostFocus += DGridEditComboBox_LostFocus;
        }

        /// <summary>
        /// LostFocus event handler
        /// </summary>
        /// <param name="sender">Object who raise the event</param>
        /// <param name="e">Event parameters</param>
        private void DGridEditComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            Grid.RemoveEditMode(DGridEditBoxType.ComboBox);
        }

        /// <summary>
        /// PreviewKeyDown event handler
        /// </summary>
        /// <param name="sender">Object who raise the events</param>
        /// <param name="e">Key Event parameters</param>
        private void DGridEditComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (DGrid.EnterEscapeKeys.Contains(e.Key))//如果是回车键
            {
                LastKey = e.Key;
                Grid.Focus();
                e.Handled = true; //会屏蔽 回车等动作
            }
        }
    }
}
