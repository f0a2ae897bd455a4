/*
 * Turns an XML string into a list of help topics, each built from the TAG and TITLE child elements
 * of a TOPIC element. HelpParams and HelpToken are plain holders for a topic type, a search string
 * and typed pieces of text. Parse failures are reported to the user with a message box instead of
 * being thrown to the caller.
 */
using System.Xml.Linq;

namespace Dorleno
{
    public class HelpParams
    {
        public HelpTopicType Type;

        public string Search = "";
    }

    public class HelpTopic
    {
        public HelpTopicType Type;

        public string Title { get; set; }

        public string Tag { get; set; }

        public List<HelpToken> Tokens = [];

        /// <summary>
        /// Finds TOPIC elements at any depth, not only direct children of the root. Only Tag and
        /// Title are filled, so Type and Tokens keep their defaults. Null or empty input returns an
        /// empty list and shows no message.
        /// </summary>
        public static List<HelpTopic> GetTopics(string XML)
        {
            List<HelpTopic> Topics = [];

            if (!String.IsNullOrEmpty(XML))
            {
                try
                {
                    IEnumerable<XElement> Records = System.Xml.Linq.XDocument.Parse(XML).Descendants("TOPIC").Select(p => p);

                    foreach (XElement Record in Records)
                    {
                        XElement xel;

                        string tag = "";

                        xel = Record.Element("TAG");

                        if (xel != null)
                        {
                            if (!string.IsNullOrEmpty(xel.Value))
                            {
                                tag = xel.Value;
                            }
                        }

                        string title = "";

                        xel = Record.Element("TITLE");

                        if (xel != null)
                        {
                            if (!string.IsNullOrEmpty(xel.Value))
                            {
                                title = xel.Value;
                            }
                        }

                        // A topic that lacks either a non-empty TAG or a non-empty TITLE is
                        // skipped without notice.
                        if (!string.IsNullOrEmpty(tag) && !string.IsNullOrEmpty(title))
                        {
                            Topics.Add(new() { Tag = tag, Title = title, });
                        }
                    }
                }
                catch (Exception)
                {
                    // Malformed XML makes XDocument.Parse throw before any topic is added, so the
                    // caller gets an empty list after this message.
                    System.Windows.MessageBox.Show("Help topics are in invalid format !", "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                }
            }

            return Topics;
        }
    }

    public class HelpToken
    {
        public HelpTokenType HelpTokenType = HelpTokenType.Normal;

        public String Text = "";
    }
}
