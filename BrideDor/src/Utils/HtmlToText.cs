/*
 * Extracts readable text from an HTML file or string with HtmlAgilityPack by walking the node tree
 * depth-first. Elements recurse into their children, text nodes write their entity-decoded text,
 * and comments and other node kinds are dropped.
 */
using System;
using System.IO;
using HtmlAgilityPack;

namespace BrideDor.Utils
{
    public static class HtmlToText
    {
        public static string Convert(string path)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.Load(path);

            StringWriter sw = new StringWriter();
            ConvertTo(doc.DocumentNode, sw);
            sw.Flush();
            return sw.ToString();
        }

        public static string ConvertHtml(string html)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            StringWriter sw = new StringWriter();
            ConvertTo(doc.DocumentNode, sw);
            sw.Flush();
            return sw.ToString();
        }

        public static void ConvertTo(HtmlNode node, TextWriter outText)
        {
            switch (node.NodeType)
            {
                case HtmlNodeType.Document:
                    ConvertContentTo(node, outText);
                    break;
                case HtmlNodeType.Element:
                    // Only <p> emits a line break, written before its content; other tags add no
                    // separator between runs of text.
                    if (node.Name == "p") outText.Write("\r\n");
                    if (node.HasChildNodes) ConvertContentTo(node, outText);
                    break;
                case HtmlNodeType.Text:
                    // script and style must not be output
                    string parentName = ((HtmlTextNode)node).ParentNode.Name;
                    if ((parentName == "script") || (parentName == "style")) break;

                    string s = ((HtmlTextNode)node).Text;
                    // Whitespace-only text nodes are dropped whole, so "<b>a</b> <i>b</i>" yields
                    // "ab"; HtmlAgilityPack's placeholder text for overlapped closing tags is
                    // skipped too.
                    if (!HtmlNode.IsOverlappedClosingElement(s) && s.Trim().Length > 0)
                        outText.Write(HtmlEntity.DeEntitize(s));
                    break;
                default:
                    break;
            }
        }

        private static void ConvertContentTo(HtmlNode node, TextWriter outText)
        {
            foreach (var subnode in node.ChildNodes) ConvertTo(subnode, outText);
        }
    }
}
