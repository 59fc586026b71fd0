using System.Xml;

namespace DS4Control
{
    public static class XMLHelper
    {
        /// <summary>
        /// The text of the node at xpath, or fallback where there is no such node.
        /// </summary>
        public static string GetXMLValue(XmlDocument doc, string xpath, string fallback)
        {
            XmlNode node = doc.SelectSingleNode(xpath);
            return node == null ? fallback : node.InnerText;
        }
    }
}
