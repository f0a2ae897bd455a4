/*
 * Turns tagged help text into formatted runs inside a WPF TextBlock, and reads or writes the
 * encoded help file the text comes from. GetHelpText decodes the file, checks its appended hash
 * and strips the wrapper markers. ParseText then substitutes the tax, state and country
 * placeholders and cuts the text into HelpToken items, which WriteHelp maps onto the Write
 * extension methods. Hyperlink tokens become clickable links whose target, with LinkPrefix removed
 * and uppercased, is handed to the GoLink delegate. HashHelp produces the exact file layout that
 * GetHelpText expects.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Controls.Ribbon;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.IO;


namespace Dorleno
{
    public static class HelpWriter
    {

        /// <summary>
        /// H_Click invokes this delegate directly, so it must be assigned before any rendered link
        /// is clicked.
        /// </summary>
        public static GoLink GoLink;  
        /// <summary>
        /// This is a relative name, so both GetHelpText and HashHelp resolve it against the
        /// process's current directory.
        /// </summary>
        public static string FileName = "Help.hlp";
        /// <summary>
        /// These markers wrap the help body inside the encoded file. GetHelpText relies on them to
        /// separate the body from the stored hash.
        /// </summary>
        public static string HelpOpen = "<LEADHELP>";
        public static string HelpClose = "</LEADHELP>";
        public static double H1 { get; set; } = 17.5;
        public static double H2 { get; set; } = 13.75;
        public static double Normal { get; set; } = 12;
        public static double Small { get; set; } = 11;
        /// <summary>
        /// Link targets are prefixed with this to form a valid Uri, and H_Click strips exactly this
        /// many characters back off. It must therefore not change between rendering and clicking.
        /// </summary>
        public static string LinkPrefix { get; set; } = "https://help.example/";
        public static SolidColorBrush Highlight { get { return Settings.Global.GeneralHighlight; } }
        static FontFamilyConverter FFC = new FontFamilyConverter();

        //H1 H2 L H B I A
        public static string[] HelpTags = { "<H1>", "<H2>", "<L>", "<H>", "<B>", "<I>", "<A>" };
        /// <summary>
        /// Recovers the target by dropping LinkPrefix.Length characters from the NavigateUri string
        /// and uppercasing the rest. For example, a link built from target "Rates" calls
        /// GoLink("RATES").
        /// </summary>
        static void H_Click(object sender, RoutedEventArgs e)
        {
            String T = ((Hyperlink)sender).NavigateUri.ToString();
            GoLink(T.Substring(LinkPrefix.Length).ToUpper());
        }

        /// <summary>
        /// Returns the same TextBlock so writes can be chained.
        /// </summary>
        public static TextBlock WriteNewLine(this TextBlock T)
        {
            T.Inlines.Add(new LineBreak());
            return T;
        }

        /// <summary>
        /// Every styled writer funnels through here, creating one Run per call with the given size,
        /// brush, style and weight. The Run is appended after the existing inlines.
        /// </summary>
        public static TextBlock WriteText(this TextBlock T, string S, double Size, SolidColorBrush B, FontStyle L, FontWeight W)
        {
            var R = new Run();
            R.Text = S;
            R.FontSize = Size;
            R.Foreground = B;
            R.FontStyle = L;
            R.FontWeight = W;
            T.Inlines.Add(R);

            return T;
        }

        public static TextBlock WriteNormal(this TextBlock T, string S)
        {
            T.WriteText(S, Normal, Settings.Global.LabelBrush, FontStyles.Normal, FontWeights.Normal);
            return T;
        }

        /// <summary>
        /// Splits "label@target" at the first @: the label is shown, and the trimmed target is
        /// appended to LinkPrefix. With no @, an @ in first position, nothing after it, or only
        /// whitespace after it, the whole string, including any @, is written as normal text. For
        /// example, "Rates@ RATES" shows "Rates" and links to LinkPrefix + "RATES".
        /// </summary>
        public static TextBlock WriteHyperLink(this TextBlock T, string S)
        {
            string link = "";
            int x = S.IndexOf("@");
            if(x> 0 && S.Length> x + 1)
            {
                link = S.Substring(x + 1).Trim();
                if(link.Length > 0)
                {
                    S = S.Substring(0, x);
                }
            }

            if (link.Length > 0)
            {
                Hyperlink H = new Hyperlink(new Run() { Text = S });
                H.NavigateUri = new Uri(LinkPrefix + link);
                H.Click += H_Click;
                T.Inlines.Add(H);

            }
            else
            {
                T.WriteNormal(S);
            }
            return T;
        }
        public static TextBlock WriteItalic(this TextBlock T, string S)
        {
            T.WriteText(S, Normal, Settings.Global.LabelBrush, FontStyles.Italic, FontWeights.Normal);
            return T;
        }
        public static TextBlock WriteBold(this TextBlock T, string S)
        {
            T.WriteText(S, Normal, Settings.Global.LabelBrush, FontStyles.Normal, FontWeights.Bold);
            return T;
        }
        public static TextBlock WriteHighlight(this TextBlock T, string S)
        {
            T.WriteText(S, Normal, Settings.Global.GeneralHighlight, FontStyles.Normal, FontWeights.Normal);
            return T;
        }

        public static TextBlock WriteH1(this TextBlock T, string S)
        {
            T.WriteText(S, H1, Settings.Global.LabelBrush, FontStyles.Normal, FontWeights.Normal);
            return T;
        }
        public static TextBlock WriteH2(this TextBlock T, string S)
        {
            T.WriteText(S, H2, Settings.Global.LabelBrush, FontStyles.Normal, FontWeights.Normal);
            return T;
        }

        public static TextBlock WriteSmall(this TextBlock T, string S)
        {
            T.WriteText(S, Small, Settings.Global.LabelBrush, FontStyles.Normal, FontWeights.Normal);
            return T;
        }

        public static TextBlock WriteSmallHighlight(this TextBlock T, string S)
        {
            T.WriteText(S, Small, Settings.Global.GeneralHighlight, FontStyles.Normal, FontWeights.Normal);
            return T;
        }


        /// <summary>
        /// Each tag is closed by itself, as in &lt;B&gt;text&lt;B&gt;, except &lt;L&gt;, which
        /// stands alone. Each pass finds the earliest tag of any kind: text before it becomes a
        /// Normal token, and a tag at the start consumes its content up to the next identical tag.
        /// For example, "Hi &lt;B&gt;you&lt;B&gt;&lt;L&gt;" gives Normal "Hi ", Bold "you" and a
        /// Linebreak. On a format error the error is shown and the tokens parsed so far are
        /// returned.
        /// </summary>
        public static List<HelpToken> ParseText(string T)
        {
            string E = "Help text format is invalid !";
            List<HelpToken> L = new List<HelpToken>();
            try
            {
                // Placeholders are substituted before tokenizing, so the inserted setting values
                // are themselves scanned for tags.
                T = T.Replace("<TAX>", Settings.Global.TaxSystem);
                T = T.Replace("<STATE>", Settings.Global.StateName);
                T = T.Replace("<COUNTRY>", Settings.Global.CountryName);

                while (T.Length > 0)
                {
                    // X starts at MaxValue so any found position wins, and S stays empty when no
                    // tag remains.
                    int X = Int32.MaxValue;
                    string S = "";
                    foreach (string G in HelpTags)
                    {
                        int Y = T.IndexOf(G);
                        if (Y >= 0 && Y < X)
                        {
                            X = Y;
                            S = G;
                        }
                    }
                    if (!String.IsNullOrEmpty(S))
                    {
                        if (X == 0)
                        {
                            if(S == "<L>")
                            {
                                L.Add(GetNewToken(S, ""));
                                T = T.Substring(S.Length);
                            }
                            else if (T.Length > S.Length)
                            {
                                // An opening tag with nothing after it does not reach here; it
                                // falls to the error in the outer else.
                                T = T.Substring(S.Length);
                                int Y = T.IndexOf(S);
                                // Y > 0 requires non-empty content. A tag repeated immediately,
                                // such as <B><B>, or a missing closer both throw.
                                if (Y > 0)
                                {
                                    L.Add(GetNewToken(S, T.Substring(0, Y)));
                                    T = T.Substring(Y + S.Length);
                                }
                                else
                                {
                                    throw new DorlenoException(E);
                                }
                            }
                            else
                            {
                                throw new DorlenoException(E);
                            }
                        }
                        else
                        {

                            // Emits the plain text up to the next tag; the tag itself is handled
                            // on the next pass.
                            L.Add(GetNewToken("", T.Substring(0, X)));
                            T = T.Substring(X);
                        }
                    }
                    else
                    {
                        // With no tag left, the rest is one Normal token, and emptying T ends the
                        // loop.
                        L.Add(GetNewToken("", T));
                        T = "";
                    }
                }
            }
            catch (Exception Exc)
            {
                ExceptionMessage.ShowError(Exc, "Error");
            }
            return L;
        }

        /// <summary>
        /// An empty or unknown tag leaves the token as Normal. The &lt;L&gt; case blanks the text
        /// because a line break carries none.
        /// </summary>
        public static HelpToken GetNewToken(string Tag, string Text)
        {
            HelpToken TK = new HelpToken();
            TK.HelpTokenType = HelpTokenType.Normal;
            TK.Text = Text;
            switch (Tag)
            {
                case "<H1>":
                    TK.HelpTokenType = HelpTokenType.H1;
                    break;
                case "<H2>":
                    TK.HelpTokenType = HelpTokenType.H2;
                    break;
                case "<L>":
                    TK.HelpTokenType = HelpTokenType.Linebreak;
                    TK.Text = "";
                    break;
                case "<H>":
                    TK.HelpTokenType = HelpTokenType.Highlight;
                    break;
                case "<B>":
                    TK.HelpTokenType = HelpTokenType.Bold;
                    break;
                case "<I>":
                    TK.HelpTokenType = HelpTokenType.Italic;
                    break;
                case "<A>":
                    TK.HelpTokenType = HelpTokenType.HyperLink;
                    break;
            }
            return TK;
        }

        public static void WriteHelp(TextBlock TX, List<HelpToken> Tokens)
        {
            try
            {
                // Existing inlines are cleared first, so calling WriteHelp again replaces the
                // content rather than appending to it.
                TX.Inlines.Clear();
                foreach (HelpToken HTK in Tokens)
                {
                    switch (HTK.HelpTokenType)
                    {
                        case HelpTokenType.H1:
                            TX.WriteH1(HTK.Text);
                            break;
                        case HelpTokenType.H2:
                            TX.WriteH2(HTK.Text);
                            break;
                        case HelpTokenType.Linebreak:
                            TX.WriteNewLine();
                            break;
                        case HelpTokenType.Highlight:
                            TX.WriteHighlight(HTK.Text);
                            break;
                        case HelpTokenType.Normal:
                            TX.WriteNormal(HTK.Text);
                            break;
                        case HelpTokenType.Italic:
                            TX.WriteItalic(HTK.Text);
                            break;
                        case HelpTokenType.Bold:
                            TX.WriteBold(HTK.Text);
                            break;
                        case HelpTokenType.HyperLink:
                            TX.WriteHyperLink(HTK.Text);
                            break;
                    }
                }
            }
            catch (Exception Exc)
            {
                ExceptionMessage.ShowError(Exc, "Error");
            }
        }

        /// <summary>
        /// The expected file content is Base64 of HelpOpen + body + HelpClose + hash, as HashHelp
        /// writes it. Any failure, including a missing file or a hash mismatch, shows the error and
        /// returns an empty string.
        /// </summary>
        public static string GetHelpText()
        {
            string R = "";
            try
            {
                if (File.Exists(FileName))
                {
                    R = File.ReadAllText(FileName);
                    R = Utility.Base64StringToString(R);
                    // Splits at the first HelpClose: everything after it is the stored hash, and
                    // everything up to and including it is what was hashed.
                    string T2 = R.Substring(R.IndexOf(HelpClose) + HelpClose.Length);
                    R = R.Substring(0, R.IndexOf(HelpClose) + HelpClose.Length);
                    string T1 = Utility.ComputeRawHash(R);

                    if (T2 != T1)
                    {
                        throw new DorlenoException(FileName + "\nfile is invalid !");
                    }
                    // Removes the opening marker by its length and cuts at the closing marker,
                    // leaving only the body.
                    R = R.Substring(HelpOpen.Length);
                    R = R.Substring(0, R.IndexOf(HelpClose));
                }
                else
                {
                    throw new DorlenoException("Help file " + FileName + " is not found !");
                }
            }
            catch (Exception Exc)
            {
                R = "";
                ExceptionMessage.ShowError(Exc, "Error");
            }
            return R;
        }

        /// <summary>
        /// After a Yes confirmation, builds FileName from Help.txt in the layout GetHelpText
        /// verifies. The text is wrapped in the markers, the hash of that wrapped text is appended,
        /// and the whole is Base64-encoded. Answering No leaves both files untouched, and a missing
        /// Help.txt is reported as an error.
        /// </summary>
        public static void HashHelp()
        {
            try
            {
                string F2 = "Help.txt";
                if (File.Exists(F2))
                {
                    MessageBoxResult M = AlertBox.MessageBoxEx("Create " + FileName + " file from " + F2 + " ?\nExisting " + FileName + " file will be overwritten !", "Help", MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (M == MessageBoxResult.Yes)
                    {
                        string T = File.ReadAllText(F2);
                        T = HelpOpen + T + HelpClose;
                        string S = Utility.ComputeRawHash(T);
                        T = T + S;
                        T = Utility.StringToBase64String(T);
                        if (File.Exists(FileName))
                        {
                            File.Delete(FileName);
                        }
                        File.WriteAllText(FileName, T);
                        AlertBox.MessageBoxEx(FileName + " created !", "", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                }
                else
                {
                    throw new DorlenoException(F2 + "\nFile not found !");
                }
            }
            catch (Exception Exc)
            {
                ExceptionMessage.ShowError(Exc, "Error");
            }
        }


    }
}
