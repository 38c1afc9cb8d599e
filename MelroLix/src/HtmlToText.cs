/*
 * Turns HTML into plain text by parsing it with HtmlAgilityPack and walking the node tree
 * depth-first, writing text nodes to a TextWriter. Convert and ConvertHtml differ only in whether
 * they take a stream or a string. ConvertTo and ConvertContentTo call each other to recurse
 * through child nodes.
 */
using System;
using HtmlAgilityPack;
using System.IO;

namespace MelroLix
{
	public class HtmlToText
	{
		public HtmlToText()
		{
		}

		public string Convert(Stream stream)
		{
			var doc = new HtmlDocument();
			doc.Load(stream);
			var sw = new StringWriter();
			ConvertTo(doc.DocumentNode, sw);
			sw.Flush();
			return sw.ToString();
		}

        public string ConvertHtml(string html)
		{
			var doc = new HtmlDocument();
			doc.LoadHtml(html);
            var sw = new StringWriter();
			ConvertTo(doc.DocumentNode, sw);
			sw.Flush();
			return sw.ToString();
		}

		public void ConvertTo(HtmlNode node, TextWriter outText)
		{
			switch (node.NodeType)
			{
				case HtmlNodeType.Comment:
					// don't output comments
					break;

				case HtmlNodeType.Document:
					ConvertContentTo(node, outText);
					break;

				case HtmlNodeType.Text:
					// script and style must not be output
					string parentName = node.ParentNode.Name;
					if ((parentName == "script") || (parentName == "style"))
						break;

					// get text
					string html = ((HtmlTextNode)node).Text;
					// Overlapped closing-tag text is skipped here. Below, whitespace-only text is
					// dropped and entities are decoded before the text is written.
					if (HtmlNode.IsOverlappedClosingElement(html))
						break;

					// write it out
					if (html.Trim().Length > 0)
						outText.Write(HtmlEntity.DeEntitize(html));
					break;

				case HtmlNodeType.Element:
					switch (node.Name)
					{
						// Only p elements add a line break, written before their content. Other
						// tags add nothing, so text from adjacent block elements runs together.
						case "p":
							outText.Write("\r\n");
							break;
					}

					if (node.HasChildNodes)
					{
						ConvertContentTo(node, outText);
					}
					break;
			}
		}


		private void ConvertContentTo(HtmlNode node, TextWriter outText)
		{
			foreach (HtmlNode subnode in node.ChildNodes)
				ConvertTo(subnode, outText);
		}
	}
}
