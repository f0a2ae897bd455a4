using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Dorleno
{
    public static class AllColors
    {
        public static SolidColorBrush Light { get; set; } = new SolidColorBrush(Color.FromArgb(0xd0, 0, 0, 0));
        public static SolidColorBrush Medium { get; set; } = new SolidColorBrush(Color.FromArgb(0xd2, 0, 0, 0));
        public static SolidColorBrush Dark { get; set; } = new SolidColorBrush(Color.FromArgb(0xe4, 0, 0, 0));
        public static SolidColorBrush MenuBackground { get; set; } = Brushes.GhostWhite;
        public static SolidColorBrush ToggleBackground { get; set; } = Brushes.LightGray;
        public static Color DocumentCaption { get; set; } = System.Windows.Media.Colors.DarkOliveGreen;

        public static Color DarkColor { get; set; }
        public static Color LabelColor { get; set; }
        public static Color GhostWhite { get; set; }
        public static Color HighlightTextBoxColor { get; set; }
        public static Color DocumentTabColor { get; set; }
        public static Color GridBlueColor { get; set; }
        public static SolidColorBrush MediumFontSizeColor { get; set; }
        public static SolidColorBrush TabItemHeaderBackground { get; set; }
        public static SolidColorBrush GridHighlightForeground { get; set; }
        public static SolidColorBrush GridHighlightBackground { get; set; }
        public static SolidColorBrush ButtonSelectedBackground { get; set; } = Brushes.White;
        public static SolidColorBrush ButtonSelectedForeground { get; set; } = Brushes.DarkSlateGray;

        public static SolidColorBrush LabelBrush { get; set; }
        public static SolidColorBrush HighlightTextBoxBrush { get; set; }
        public static SolidColorBrush DocumentTabBrush { get; set; }
        public static SolidColorBrush GridBlueBrush { get; set; }
        public static SolidColorBrush TextColor { get; set; }
        public static SolidColorBrush TextGrayColor { get; set; }
        public static SolidColorBrush EntityNameColor { get; set; }
        public static SolidColorBrush BlueBackground { get; set; }
        public static SolidColorBrush GoldBackground { get; set; }
        public static SolidColorBrush DarkColorBrush { get; set; }
        public static SolidColorBrush MainWindowBackground { get; set; }
        public static SolidColorBrush MainWindowButtonForeground { get; set; }
        public static SolidColorBrush MainWindowLSBColor { get; set; }
        public static SolidColorBrush MainWindowLSForeColor { get; set; }
        public static Color StatusBarColor { get; set; }
        public static SolidColorBrush StatusBarBrush { get; set; }
        public static Color LightColor { get; set; }
        public static SolidColorBrush LightColorBrush { get; set; }
        public static SolidColorBrush ToolButtonBackground { get; set; }
        public static SolidColorBrush InnerBrush { get; set; }
        public static SolidColorBrush HighlightBrush { get; set; }
        public static SolidColorBrush CheckBorderBrush { get; set; }
        public static SolidColorBrush CheckBackground { get; set; }
        public static SolidColorBrush CheckStroke { get; set; }
        public static SolidColorBrush TextBoxBackground { get; set; }
        public static SolidColorBrush RadioEllipse { get; set; }
        public static SolidColorBrush MouseOver { get; set; }
        public static SolidColorBrush ButtonForeground { get; set; }
        public static SolidColorBrush ButtonBackground { get; set; }
        public static SolidColorBrush BorderBrush { get; set; }
        public static SolidColorBrush ButtonBorderBrush { get; set; }
        public static SolidColorBrush BorderBackground { get; set; }
        public static SolidColorBrush ExpanderBackground { get; set; }
        public static SolidColorBrush BlueText { get; set; }
        public static SolidColorBrush SaddleBrown { get; set; }
        public static SolidColorBrush DarkSlateGray { get; set; }
        public static SolidColorBrush WinBackground { get; set; }
        public static SolidColorBrush White { get; set; }
        public static SolidColorBrush Black { get; set; }
        public static SolidColorBrush Selected { get; set; }
        public static SolidColorBrush DisabledForeground { get; set; }
        public static SolidColorBrush DisabledBackground { get; set; }
        public static SolidColorBrush ControlForeground { get; set; }
        public static SolidColorBrush ControlBackground { get; set; }
        public static SolidColorBrush SelectedForeground { get; set; }
        public static SolidColorBrush SelectedBackground { get; set; }
        public static SolidColorBrush ComboForeground { get; set; }
        public static SolidColorBrush ComboItemHighlight { get; set; }
        public static SolidColorBrush ComboBorder { get; set; } = Brushes.DarkGray;
        public static SolidColorBrush ComboBackground { get; set; } = Brushes.White;
        public static SolidColorBrush ComboPopupBackground { get; set; } = Brushes.White;
        public static SolidColorBrush GeneralHighlight { get; set; }

        public static SolidColorBrush MenuItemHighlight { get; set; } = Brushes.White;
        public static SolidColorBrush GoldenBrush { get; set; }
        public static SolidColorBrush GreenBrush { get; set; }
        public static SolidColorBrush HighlightBlue { get; set; }
        public static SolidColorBrush HighlightText { get; set; }
        public static SolidColorBrush BlueHighlight { get; set; }
        public static List<string> ColorStrings { get; set; }
        public static List<Color> Colors { get; set; }
        public static List<Color> SystemColors { get; set; }
        public static Random Random = new Random(Environment.TickCount);
        static AllColors()
        {
            TextColor = Brushes.DarkBlue;
            TextGrayColor = Brushes.DarkSlateGray;
            DarkColor = Color.FromArgb(255, 41, 57, 85);
            LabelColor = Color.FromArgb(255, 40, 40, 40);
            GhostWhite = System.Windows.Media.Colors.GhostWhite;
            HighlightTextBoxColor = LabelColor;
            DocumentTabColor = System.Windows.Media.Colors.DarkOliveGreen;
            GridBlueColor = Color.FromArgb(255, 16, 108, 166);
            MediumFontSizeColor =  Brushes.DarkOliveGreen;
            TabItemHeaderBackground = Brushes.GhostWhite;
            GridHighlightForeground =  Brushes.White;
            GridHighlightBackground = Brushes.OrangeRed;
            LabelBrush =  new SolidColorBrush(LabelColor);
            HighlightTextBoxBrush = Brushes.SaddleBrown;
            DocumentTabBrush = new SolidColorBrush(DocumentTabColor);
            GridBlueBrush = new SolidColorBrush(GridBlueColor);
            BlueBackground = new SolidColorBrush(Color.FromArgb(255, 25, 121, 202));
            GoldBackground = new SolidColorBrush(Color.FromArgb(255, 255, 234, 156));
            DarkColorBrush = new SolidColorBrush(DarkColor);
            MainWindowBackground = Brushes.White;
            MainWindowButtonForeground = new SolidColorBrush(Color.FromArgb(255, 41, 57, 85));
            MainWindowLSBColor = Brushes.DarkOliveGreen;
            MainWindowLSForeColor = Brushes.White;
            StatusBarColor = Color.FromArgb(255, 63, 46, 29);
            StatusBarBrush = new SolidColorBrush(StatusBarColor);
            LightColor = Color.FromArgb(255, 242, 238, 238);
            LightColorBrush = new SolidColorBrush(LightColor);
            ToolButtonBackground = new SolidColorBrush(Color.FromArgb(255, 252, 252, 252));
            HighlightBrush =Brushes.OrangeRed;
            CheckBorderBrush = Brushes.DarkSlateGray;
            CheckBackground = Brushes.White;
            CheckStroke = Brushes.SaddleBrown;
            TextBoxBackground = Brushes.White;
            RadioEllipse = Brushes.DarkSlateGray;
            MouseOver = new SolidColorBrush(Color.FromArgb(255, 190, 230, 253));
            ButtonForeground = LabelBrush;
            ButtonBackground = new SolidColorBrush(Color.FromArgb(255, 240, 240, 240));
            BorderBackground = Brushes.GhostWhite;
            ExpanderBackground = Brushes.GhostWhite;
            BorderBrush = Brushes.LightGray;
            ButtonBorderBrush = Brushes.Silver;
            BlueText = Brushes.Navy;
            SaddleBrown = Brushes.SaddleBrown;
            DarkSlateGray = Brushes.DarkSlateGray;
            WinBackground = Brushes.White;
            White = Brushes.White;
            Black = Brushes.Black;
            Selected = Brushes.Lavender;
            DisabledForeground = Brushes.LightGray;
            DisabledBackground = Brushes.White;
            ControlForeground = LabelBrush;
            ControlBackground = Brushes.White;
            SelectedForeground = Brushes.White;
            SelectedBackground = DarkTheme.HeaderFooter;
            ComboForeground = LabelBrush;
            ComboItemHighlight = new SolidColorBrush(Color.FromArgb(255, 240, 240, 240));

            GeneralHighlight = Brushes.Navy;
            GoldenBrush = Brushes.DarkGoldenrod;
            GreenBrush = Brushes.DarkGreen;
            InnerBrush = GoldenBrush;
            EntityNameColor = GoldenBrush;
            HighlightBlue = new SolidColorBrush(Color.FromArgb(255, 48, 48, 192));
            HighlightText = new SolidColorBrush(Color.FromArgb(255, 48, 48, 192));
            BlueHighlight = new SolidColorBrush(Color.FromArgb(255, 10, 55, 69));
            ColorStrings = new List<string>();
            Colors = new List<Color>();
            foreach (var item in typeof(System.Windows.Media.Colors).GetProperties())
            {
                ColorStrings.Add(item.Name);
                Colors.Add((Color)ColorConverter.ConvertFromString(item.Name));
            }
            SystemColors = new List<Color>();
            foreach (var item in typeof(System.Windows.SystemColors).GetProperties())
            {
                if (item.GetValue(null, null).GetType().ToString() == "System.Windows.Media.Color")
                   SystemColors.Add((Color)item.GetValue(null, null));
            }
        }

        public static string GetRandomColorString()
        {
            var iNum = Random.Next(ColorStrings.Count);
            return ColorStrings[iNum];
        }

        public static Color GetRandomColor()
        {
            var iNum = Random.Next(Colors.Count);
            return Colors[iNum];
        }

        public static Color GetRandomSystemColor()
        {
            var iNum = Random.Next(SystemColors.Count);
            return SystemColors[iNum];
        }

        public static SolidColorBrush GetRandomSolidBrush()
        {
            return new SolidColorBrush(GetRandomColor());
        }

        public static SolidColorBrush GetRandomSystemSolidBrush()
        {
            return new SolidColorBrush(GetRandomSystemColor());
        }

        public static RadialGradientBrush GetRandomRadialBrush()
        {
            var rgb = new RGBrush(GetRandomColor());
            return rgb.Brush;
        }

        public static RadialGradientBrush GetRandomSystemRadialBrush()
        {
            var rgb = new RGBrush(GetRandomSystemColor());
            return rgb.Brush;
        }

        public static Color GetRandomDarkColor()
        {
            //Get a Random color and then convert the lowest of 3 colors to 0-15 value
            var rnd = new Random();
            var color = new Color();
            color.A = 255;
            color.R = (byte)rnd.Next(0, 255);
            color.G = (byte)rnd.Next(0, 255);
            color.B = (byte)rnd.Next(0, 255);
            int max = Math.Min(Math.Min(color.R, color.G), color.B);
            if (max > 40)
            {
                if (color.R==max)
                {
                    color.R = (byte)rnd.Next(0, 16);
                }
                else if (color.G==max)
                {
                    color.G = (byte)rnd.Next(0, 16);
                }
                else
                {
                    color.B = (byte)rnd.Next(0, 16);
                }
            }
            return color;
        }

        public static SolidColorBrush GetRandomDarkSolidBrush()
        {
            return new SolidColorBrush(GetRandomDarkColor());
        }

        public static RadialGradientBrush GetRandomDarkRadialBrush()
        {
            var rgb = new RGBrush(GetRandomDarkColor());
            return rgb.Brush;
        }
    }
}
