/*
 * Help viewer that reads the whole help text from HelpWriter, takes the topic list from its
 * <TOPICS> section, and parses each topic's own tagged section into tokens. Topics whose section
 * is found go into AllTopics. GetTopics filters those by search text into the Topics collection
 * bound to the list, and SelectTopic renders a topic's tokens into TopicText. Links inside the
 * text call back into GoLink, which HelpWriter holds as a delegate. Each new selection pushes the
 * previous tag onto TopicStack so GoBack can return to it. The Started flag keeps the selection
 * and font handlers quiet while the list is being rebuilt.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using System;

namespace Dorleno.Help
{
    public partial class ViewHelp : Window
    {
        /// <summary>
        /// Must be set before the window loads, because Window_Loaded reads Params.Search for the
        /// initial filter and Params.Type for the initial topic.
        /// </summary>
        public HelpParams Params;
        public ObservableCollection<string> FontList { get; set; }

        /// <summary>
        /// Filtered topics bound to TopicList, so an index in TopicList.SelectedIndex is an index
        /// into this collection.
        /// </summary>
        private ObservableCollection<HelpTopic> Topics;
        /// <summary>
        /// Tag of the displayed topic. It is empty before the first selection and is cleared by
        /// GoBack so that the topic being left is not pushed again.
        /// </summary>
        private string CurrentTag = "";
        private List<HelpTopic> AllTopics;
        /// <summary>
        /// Upper-cased tags of previously shown topics; the last element is the most recent and is
        /// what GoBack returns to.
        /// </summary>
        private List<string> TopicStack;
        /// <summary>
        /// False until the first GetTopics completes, so setting ContentFont.SelectedValue during
        /// load does not change the text font and the list rebuild does not render topics early.
        /// </summary>
        private bool Started;

        public ViewHelp()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender,RoutedEventArgs e)
        {
            try
            {
                TopicStack = new List<string>();
                // Registers GoLink so links rendered by HelpWriter can navigate within this
                // window.
                HelpWriter.GoLink = GoLink;
                string FontN = "Segoe UI";
                bool NewFont = false;
                FontList = new ObservableCollection<string>();
                // Scans every installed font; if Segoe UI is found it is applied to all captions
                // and lists and preselected in the font picker, otherwise the picker shows
                // Settings.FontFamily.
                foreach (FontFamily f in Fonts.SystemFontFamilies)
                {
                    FontList.Add(f.ToString());
                    if (f.ToString() == FontN)
                    {
                        Caption.FontFamily = f;
                        ListTitle.FontFamily = f;
                        TopicTitle.FontFamily = f;
                        TopicList.FontFamily = f;
                        TopicText.FontFamily = f;
                        Search.FontFamily = f;
                        FontTitle.FontFamily = f;
                        ContentFont.FontFamily = f;
                        NewFont = true;
                    }
                }
                ContentFont.ItemsSource = FontList;
                ContentFont.SelectedValue = NewFont ? FontN : Settings.FontFamily;
                // Leaves a 24-unit margin between the topic text and its container.
                TopicText.Width = Container.ActualWidth - 24;
                AllTopics = new List<HelpTopic>();
                Topics = new ObservableCollection<HelpTopic>();
                TopicList.ItemsSource = Topics;
                BuildTopics();
                GetTopics(Params.Search.Trim().ToUpper());
                // Selecting a topic of the requested type raises Topic_Changed. Since GetTopics
                // has already set Started, that displays the topic and pushes the first topic's
                // tag onto the stack.
                if (Params.Type != HelpTopicType.None)
                {
                    for (int i = 0; i < Topics.Count; i++)
                    {
                        if (Topics[i].Type == Params.Type)
                        {
                            TopicList.SelectedIndex = i;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }
        private void BuildTopics()
        {
            try
            {
                string OpenTag = "<TOPICS>";
                string CloseTag = "</TOPICS>";
                AllTopics = new List<HelpTopic>();
                string BodyText = HelpWriter.GetHelpText();
                // Empty help text leaves AllTopics empty without raising an error.
                if (!String.IsNullOrEmpty(BodyText))
                {
                    int StartPoint = BodyText.IndexOf(OpenTag);
                    int EndPoint = 0;
                    List<HelpTopic> HelpList = new List<HelpTopic>();
                    if (StartPoint >= 0)
                    {
                        EndPoint = BodyText.IndexOf(CloseTag);
                        if (EndPoint > StartPoint)
                        {
                            // The slice keeps both tags. For example, with StartPoint 10, EndPoint
                            // 50 and a 9-character close tag, the length is 49, covering
                            // characters 10 to 58.
                            HelpList = HelpTopic.GetTopics(BodyText.Substring(StartPoint, (EndPoint + CloseTag.Length) - StartPoint));
                        }
                        else
                        {
                            // Format errors are caught below and shown, leaving AllTopics empty.
                            throw new DorlenoException("Help file format is invalid !");
                        }
                    }
                    else
                    {
                        throw new DorlenoException("Help file format is invalid !");
                    }

                    foreach (HelpTopic Topic in HelpList)
                    {
                        // Only the first <TAG> and first </TAG> occurrences are used. A topic
                        // whose tags are missing or in the wrong order is dropped silently.
                        OpenTag = "<" + Topic.Tag + ">";
                        CloseTag = "</" + Topic.Tag + ">";
                        StartPoint = BodyText.IndexOf(OpenTag);
                        if (StartPoint >= 0)
                        {
                            EndPoint = BodyText.IndexOf(CloseTag);
                            if (EndPoint > StartPoint)
                            {
                                // Takes only the text between the tags. For example, "<INTRO>" (7
                                // chars) at 100 and its close tag at 150 gives start 107 and
                                // length 43.
                                string VText = BodyText.Substring(StartPoint + OpenTag.Length, (EndPoint - StartPoint) - OpenTag.Length);
                                Topic.Tokens = HelpWriter.ParseText(VText);
                                AllTopics.Add(Topic);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionMessage.ShowError(ex, "Error");
            }
        }

        private void GetTopics(string S)
        {
            Started = false;
            S = S.Trim().ToUpper();
            // Search text of one to three characters, after trimming, is rejected and treated as
            // empty, so "ABC" shows a message and lists all topics while "ABCD" filters.
            if (!String.IsNullOrEmpty(S) & S.Length <= 3)
            {
                S = "";
                AlertBox.MessageBoxEx("Search string is too short !", "Search", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            Topics.Clear();
            foreach (HelpTopic Topic in AllTopics)
            {
                bool Found = true;
                if (!String.IsNullOrEmpty(S))
                {
                    Found = false;
                    // Matches without regard to case; a topic qualifies if any one of its tokens
                    // contains the search text.
                    foreach (HelpToken Tok in Topic.Tokens)
                    {
                        if (Tok.Text.ToUpper().IndexOf(S) >= 0)
                        {
                            Found = true;
                            break;
                        }
                    }
                }
                if (Found)
                {
                    Topics.Add(Topic);
                }
            }
            // With no matches, the list empties, SetTopic does nothing and the previous topic
            // stays on screen.
            if (Topics.Count > 0) TopicList.SelectedIndex = 0;
            Started = true;
            SetTopic();
        }

        private void Topic_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started) SetTopic();
        }

        private void SetTopic()
        {
            if ((TopicList.SelectedIndex >= 0) & (Topics.Count > 0))
            {
                SelectTopic(Topics[TopicList.SelectedIndex]);
            }
        }

        public void SelectTopic(HelpTopic helpTopic)
        {
            if (!String.IsNullOrEmpty(CurrentTag))
            {
                // The outgoing topic is pushed before being replaced, so the Back button appears
                // as soon as a second topic is shown.
                TopicStack.Add(CurrentTag.ToUpper());
            }
            GoBack.Visibility = TopicStack.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            CurrentTag = helpTopic.Tag;
            TopicTitle.Text = helpTopic.Title;
            // Cleared first because WriteHelp adds inlines to what is already there.
            TopicText.Inlines.Clear();
            HelpWriter.WriteHelp(TopicText, helpTopic.Tokens);
        }

        private void Search_Topic(object sender, MouseButtonEventArgs e)
        {
            GetTopics(Search.Text.Trim().ToUpper());
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Font_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                // SelectedItem is a string because ContentFont is bound to FontList. The new font
                // applies only to the topic text.
                TopicText.FontFamily = new FontFamily((string)ContentFont.SelectedItem);
            }
        }

        private void GoLink(string topic)
        {
            foreach (HelpTopic helpTopic in AllTopics)
            {
                // Tags are upper-cased but the link text is not, so a link matches only if it is
                // already upper case; with no match the view stays unchanged.
                if (helpTopic.Tag.ToUpper() == topic)
                {
                    SelectTopic(helpTopic);
                    break;
                }
            }
        }

        private void GoBack_Click(object sender, RoutedEventArgs e)
        {
            if (TopicStack.Count > 0)
            {
                // Reads the most recent tag without removing it; it is popped only when a matching
                // topic exists. Clearing CurrentTag keeps SelectTopic from pushing the topic being
                // left, so going back does not build a forward trail.
                string TopicTag = TopicStack[TopicStack.Count - 1];
                foreach (HelpTopic helpTopic in AllTopics)
                {
                    if (helpTopic.Tag.ToUpper() == TopicTag)
                    {
                        CurrentTag = "";
                        TopicStack.RemoveAt(TopicStack.Count - 1);
                        SelectTopic(helpTopic);
                        break;
                    }
                }
            }
        }
    }
}
