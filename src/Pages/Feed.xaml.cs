/*
 * Downloads an RSS feed, turns each item into a newsItem, and binds the list to the page's news
 * list; a failure at any step stops the loading silently. Item buttons carry their link in Tag,
 * and Button_Click opens only absolute http or https addresses. RichTextBoxHelper adds a two-way
 * attached string property that holds a RichTextBox's content as XAML. Setting that property
 * rebuilds the document, and edits in the document write the serialized XAML back through the same
 * property, guarded by a shared flag.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Documents;
using System.Net;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace InputMapper.Pages
{
    /// <summary>
    /// Interaction logic for Feed.xaml
    /// </summary>
    public partial class Feed : Page
    {
        public List<newsItem> newsItemsList = new List<newsItem>();

        public Feed()
        {
            InitializeComponent();
            getNewsItems();
        }

        private void getNewsItems()
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create("https://controller-tool.example/?format=feed&type=rss");
                // The timeout is in milliseconds, so a server that does not answer within five
                // seconds makes GetResponse throw into the outer catch.
                webRequest.Timeout = 5000;
                Stream s = webRequest.GetResponse().GetResponseStream();
                XmlDocument doc = new XmlDocument();
                // With no resolver, the parser does not fetch external DTDs or entities that the
                // feed references.
                doc.XmlResolver = null;
                try
                {
                    doc.Load(s);
                }
                finally
                {
                    // Closing the stream in finally releases it even when Load throws.
                    s.Close();
                }

                // Each item needs title, link, description, author, category and pubDate children.
                // A missing child makes SelectSingleNode return null, and the InnerText access
                // then throws, which ends the loop before the list is bound.
                foreach (XmlNode node in doc.SelectNodes("./rss/channel/item"))
                {
                    // The author regex keeps the text inside the first pair of parentheses, so
                    // "name (Editor)" yields "Editor"; with no parentheses the group value is an
                    // empty string. DateTime.Parse reads pubDate with the current culture.
                    newsItemsList.Add(new newsItem()
                    {
                        title = node.SelectSingleNode("title").InnerText,
                        link = node.SelectSingleNode("link").InnerText,
                        description = node.SelectSingleNode("description").InnerText,
                        author = Regex.Match(node.SelectSingleNode("author").InnerText, @"\(([^)]*)\)").Groups[1].Value,
                        category = node.SelectSingleNode("category").InnerText,
                        date = DateTime.Parse(node.SelectSingleNode("pubDate").InnerText)
                    });
                }
                // The binding happens only after every item has parsed. ItemsSource receives the
                // plain List, which raises no change notifications.
                newsList.ItemsSource = newsItemsList;
            }
            catch { }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Uri link;
            // Tag holds the item's link. TryCreate rejects relative or malformed text and the
            // scheme test rejects anything other than http and https, so those links are ignored.
            if (Uri.TryCreate((sender as System.Windows.Controls.Button).Tag.ToString(), UriKind.Absolute, out link)
                && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps))
            {
                Process.Start(link.AbsoluteUri);
            }
        }
    }

    /// <summary>
    /// Plain data for one feed item, filled by getNewsItems. author holds only the name found in
    /// parentheses, and date holds the parsed pubDate.
    /// </summary>
    public class newsItem
    {
        public string title { get; set; }
        public string link { get; set; }
        public string description { get; set; }
        public string author { get; set; }
        public string category { get; set; }
        public DateTime date { get; set; }
    }

    public class RichTextBoxHelper : DependencyObject
    {
        /// <summary>
        /// Static, so every RichTextBox using this property shares it. It is true only while a
        /// write-back is being stored.
        /// </summary>
        private static bool writingBack;

        public static string GetDocumentXaml(DependencyObject obj)
        {
            return (string)obj.GetValue(DocumentXamlProperty);
        }

        public static void SetDocumentXaml(DependencyObject obj, string value)
        {
            obj.SetValue(DocumentXamlProperty, value);
        }

        /// <summary>
        /// Two-way by default, so a binding on this property receives the document's XAML after
        /// user edits without setting a binding mode.
        /// </summary>
        public static readonly DependencyProperty DocumentXamlProperty = DependencyProperty.RegisterAttached("DocumentXaml", typeof(string), typeof(RichTextBoxHelper), new FrameworkPropertyMetadata
        {
            BindsTwoWayByDefault = true,
            PropertyChangedCallback = (obj, e) =>
            {
                // The string written back from the document's own edits leaves the document as it is.
                if (writingBack)
                    return;
                RichTextBox richTextBox = (RichTextBox)obj;
                string xaml = GetDocumentXaml(richTextBox);
                // Each change builds a fresh FlowDocument from the XAML string, loaded as UTF-8
                // bytes in XAML format, and replaces whatever the box held.
                FlowDocument doc = new FlowDocument();
                TextRange range = new TextRange(doc.ContentStart, doc.ContentEnd);
                range.Load(new MemoryStream(Encoding.UTF8.GetBytes(xaml)), DataFormats.Xaml);
                richTextBox.Document = doc;
                range.Changed += (obj2, e2) =>
                {
                    // Documents replaced by a later change keep their Changed handler, so this
                    // check lets only the box's current document write back.
                    if (richTextBox.Document == doc)
                    {
                        // The range is saved as XAML into a buffer and decoded with the same UTF-8
                        // encoding used when loading.
                        MemoryStream buffer = new MemoryStream();
                        range.Save(buffer, DataFormats.Xaml);
                        writingBack = true;
                        SetDocumentXaml(richTextBox, Encoding.UTF8.GetString(buffer.ToArray()));
                        writingBack = false;
                    }
                };
            }
        });
    }
}
