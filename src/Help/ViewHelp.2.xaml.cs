/*
 * Shows help topics read from HelpWriter's text, filtered by a search string, and renders the
 * selected topic's tokens into TopicText. The topic list comes from a <TOPICS> block, and each
 * topic's body is the text between its own <Tag> and </Tag>, parsed into tokens. SelectTopic
 * pushes the previous tag onto TopicStack so GoBack can return to it. HelpWriter calls back into
 * GoLink to jump to a tag. Params must be set before loading: its Search filters the first list
 * and its Type picks the first topic of that type.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Dorleno.Classes;
using static Dorleno.Help.HelpStatic;

namespace Dorleno.Help
{
    public partial class ViewHelp : Window
    {
        public HelpParams Params;
        ObservableCollection<HelpTopic> Topics;
        /// <summary>
        /// AllTopics holds every topic parsed from the file, while Topics is the filtered subset
        /// bound to TopicList.
        /// </summary>
        List<HelpTopic> AllTopics;
        /// <summary>
        /// Uppercase tags of earlier shown topics, with the most recent last.
        /// </summary>
        List<string> TopicStack;
        public ObservableCollection<string> FontList { get; set; }
        /// <summary>
        /// False while GetTopics rebuilds the list, so Topic_Changed and Font_Selected ignore the
        /// selection events that fire meanwhile.
        /// </summary>
        bool Started;
        /// <summary>
        /// Empty before the first topic is shown and while GoBack switches topics, so that no tag
        /// is pushed onto TopicStack at those times.
        /// </summary>
        string CurrentTag = "";
        public ViewHelp()
        {
            InitializeComponent();
            CommonProperties.SetWindowProperties(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                TopicStack = new List<string>();
                // Gives HelpWriter this window's GoLink to call with a topic tag.
                HelpWriter.GoLink = new GoLink(GoLink);
                string FontName = "Segoe UI";
                bool FontSet = false;
                FontList = new ObservableCollection<string>();
                // Every system font name goes into FontList, and if a family named Segoe UI is
                // installed it is applied to the window's text elements.
                foreach (FontFamily FF in Fonts.SystemFontFamilies)
                {
                    FontList.Add(FF.ToString());
                    if (FF.ToString() == FontName)
                    {
                        Caption.FontFamily = FF;
                        ListTitle.FontFamily = FF;
                        TopicTitle.FontFamily = FF;
                        TopicList.FontFamily = FF;
                        TopicText.FontFamily = FF;
                        Search.FontFamily = FF;
                        FontTitle.FontFamily = FF;
                        ContentFont.FontFamily = FF;
                        FontSet = true;
                    }
                }
                ContentFont.ItemsSource = FontList;
                // Because Started is still false here, this selection does not change TopicText's
                // font.
                ContentFont.SelectedValue = FontSet ? FontName : Settings.FontFamily;
                TopicText.Width = Container.ActualWidth - 24;
                // Build topics from text file 
                AllTopics = new List<HelpTopic>();
                Topics = new ObservableCollection<HelpTopic>();
                TopicList.ItemsSource = Topics;
                BuildTopics();
                GetTopics(Params.Search.Trim().ToUpper());
                // Select Content
                if (Params.Type != HelpTag.None)
                {
                    // Looks only in the filtered list and takes the first topic of the wanted
                    // type; if none matches, the selection set by GetTopics stays.
                    for (int Index = 0; Index < Topics.Count; Index++)
                    {
                        if (Topics[Index].Type == Params.Type)
                        {
                            TopicList.SelectedIndex = Index;
                            break;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
        }

        void BuildTopics()
        {
            // Extract topics from text file 
            try
            {
                string StartTopics = "<TOPICS>";
                string EndTopics = "</TOPICS>";
                AllTopics = new List<HelpTopic>();
                string Text = HelpWriter.GetHelpText();
                if (!string.IsNullOrEmpty(Text))
                {
                    // Only the first <TOPICS> and first </TOPICS> count. For
                    // "ab<TOPICS>x</TOPICS>", Pos is 2, Pos2 is 11, and the length 11-2+9=18
                    // yields "<TOPICS>x</TOPICS>", both tags included.
                    int Pos = Text.IndexOf(StartTopics);
                    int Pos2 = 0;
                    List<HelpTopic> Topics = new List<HelpTopic>();
                    if (Pos >= 0)
                    {
                        Pos2 = Text.IndexOf(EndTopics);
                        if (Pos2 > Pos)
                        {
                            Topics = HelpTopic.GetTopics(Text.Substring(Pos, Pos2 - Pos + EndTopics.Length));
                        }
                        else
                        {
                            // A missing or misplaced block ends parsing in the catch below with
                            // AllTopics empty.
                            throw new DorlenoException("Help file format is invalid !");
                        }
                    }
                    else
                    {
                        throw new DorlenoException("Help file format is invalid !");
                    }
                    // This loop uses the local Topics list declared above, not the field bound to
                    // TopicList.
                    foreach (HelpTopic Topic in Topics)
                    {
                        StartTopics = "<" + Topic.Tag + ">";
                        EndTopics = "</" + Topic.Tag + ">";
                        Pos = Text.IndexOf(StartTopics);
                        // A topic whose tags are missing or out of order is left out of AllTopics
                        // without any message.
                        if (Pos >= 0)
                        {
                            Pos2 = Text.IndexOf(EndTopics);
                            if (Pos2 > Pos)
                            {
                                // The body excludes both tags. For "<A>hi</A>", Pos is 0, Pos2 is
                                // 5 and the length 5-0-3=2 gives "hi".
                                string TopicText = Text.Substring(Pos + StartTopics.Length, Pos2 - Pos - StartTopics.Length);
                                Topic.Tokens = HelpWriter.ParseText(TopicText);
                                AllTopics.Add(Topic);
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                ExceptionMessage.ShowError(Ex, "Error");
            }
        }

        void GetTopics(string S)
        {
            // Select topics with specific search string 
            Started = false;
            S = S.Trim().ToUpper();
            // A non-empty search of 1 to 3 characters is rejected with a warning and treated as
            // empty, so "ABC" lists every topic and "ABCD" filters.
            if (!string.IsNullOrEmpty(S) && S.Length <= 3)
            {
                S = "";
                AlertBox.MessageBoxEx("Search string is too short !", "Search", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            Topics.Clear();
            foreach (HelpTopic Topic in AllTopics)
            {
                bool Found = true;
                if (!string.IsNullOrEmpty(S))
                {
                    Found = false;
                    foreach (HelpToken Token in Topic.Tokens)
                    {
                        // A topic matches when any single token's uppercase text contains the
                        // search string, so a phrase spread across tokens is not found.
                        if (Token.Text.ToUpper().IndexOf(S) >= 0)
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
            if (Topics.Count > 0)
            {
                TopicList.SelectedIndex = 0;
            }
            // SetTopic is called here because selection changes made while Started was false were
            // ignored.
            Started = true;
            SetTopic();
        }

        void Topic_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                SetTopic();
            }
        }

        void SetTopic()
        {
            // Show selected topic 
            if (TopicList.SelectedIndex >= 0 && Topics.Count > 0)
            {
                SelectTopic(Topics[TopicList.SelectedIndex]);
            }
        }

        public void SelectTopic(HelpTopic helpTopic)
        {
            // The outgoing tag is pushed before switching, so each change of topic adds one back
            // step.
            if (!string.IsNullOrEmpty(CurrentTag))
            {
                TopicStack.Add(CurrentTag.ToUpper());
            }
            GoBack.Visibility = TopicStack.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            CurrentTag = helpTopic.Tag;
            TopicTitle.Text = helpTopic.Title;
            TopicText.Inlines.Clear();
            HelpWriter.WriteHelp(TopicText, helpTopic.Tokens);
        }

        void Search_Topic(object sender, MouseButtonEventArgs e)
        {
            GetTopics(Search.Text.Trim().ToUpper());
        }

        void Exit_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        void Font_Selected(object sender, SelectionChangedEventArgs e)
        {
            if (Started)
            {
                // Only TopicText changes font, and the combo's selected item is expected to be a
                // font name string.
                TopicText.FontFamily = new FontFamily((string)ContentFont.SelectedItem);
            }
        }

        void GoLink(string topic)
        {
            foreach (HelpTopic T in AllTopics)
            {
                // Only the stored tag is uppercased, so the argument must already be uppercase to
                // match, and an unknown tag does nothing.
                if (T.Tag.ToUpper() == topic)
                {
                    SelectTopic(T);
                    return;
                }
            }
        }

        private void GoBack_Click(object sender, RoutedEventArgs e)
        {
            if (TopicStack.Count > 0)
            {
                string BackTopic = TopicStack[TopicStack.Count - 1];
                foreach (HelpTopic T in AllTopics)
                {
                    if (T.Tag.ToUpper() == BackTopic)
                    {
                        // Clearing CurrentTag keeps SelectTopic from pushing the topic being left,
                        // so the stack only shrinks on a back step.
                        CurrentTag = "";
                        // The entry is popped only when its topic is found; an unknown tag leaves
                        // the stack as it is.
                        TopicStack.RemoveAt(TopicStack.Count - 1);
                        SelectTopic(T);
                        return;
                    }
                }
            }
        }
    }
}
