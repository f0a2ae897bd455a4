using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Dorleno
{
    public static class InlinesBuilder
    {
        /// <summary>
        /// One shared converter for all calls, used only when no FontFamily object is passed.
        /// </summary>
        static FontFamilyConverter FFC = new FontFamilyConverter();

        public static TextBlock AddLineBreak(this TextBlock T)
        {
            T.Inlines.Add(new LineBreak());

            return T;
        }
        /// <summary>
        /// Appends a styled Run and returns the same TextBlock so calls can be chained; Size of
        /// zero or less keeps the inherited font size.
        /// </summary>
        public static TextBlock AddText(this TextBlock T, string S, FontStyle L, FontWeight W, SolidColorBrush B, double Size = 11, string F = "Arial", FontFamily FF = null)
        {
            Run R = new Run();

            R.Text = S;
            R.FontStyle = L;
            R.FontWeight = W;
            R.Foreground = B;

            if (Size > 0)
                R.FontSize = Size;

            // An explicit FontFamily overrides the name in F.
            if (FF != null)
                R.FontFamily = FF;
            else
                R.FontFamily = (FontFamily)FFC.ConvertFromString(F);

            T.Inlines.Add(R);

            return T;
        }

        /// <summary>
        /// Appends a Run in the normal style and weight with the given brush, at the default size and
        /// font of the full overload.
        /// </summary>
        public static TextBlock AddText(this TextBlock T, string S, SolidColorBrush brush)
        {
            return T.AddText(S, FontStyles.Normal, FontWeights.Normal, brush);
        }

        /// <summary>
        /// Appends a Run of plain text; the style, weight and colour are set only where given, so the
        /// rest comes from the TextBlock.
        /// </summary>
        public static TextBlock AddText(this TextBlock T, string S, FontStyle? L = null, FontWeight? W = null, SolidColorBrush color = null)
        {
            Run R = new Run(S);
            if (L.HasValue)
                R.FontStyle = L.Value;
            if (W.HasValue)
                R.FontWeight = W.Value;
            if (color != null)
                R.Foreground = color;
            T.Inlines.Add(R);
            return T;
        }
    }
}
