	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Xml.Linq;
	using System.Xml.XPath;

	/// <summary>
	/// Converts to html table view.
	/// </summary>
	public class XmlIntoHierarchicalHtml : BaseFileOps
	{
		/// <summary>
		/// Placed before the top-level table and again in each nested table, because the method
		/// recurses.
		/// </summary>
		public const string Style =
			"\r\n<style>\r\n\r\n" +
			"h1   {color: blue;}\r\n" +
			"p    {color: red;}\r\n\r\n" +
			"table {\r\n" +
			"    font-size:16px;\r\n" +
			"    font-family: 'Trebuchet MS', Arial, Helvetica, sans-serif;\r\n" +
			"    border-collapse: collapse;\r\n" +
			"    border-spacing: 0;\r\n" +
			"    width: 100%;\r\n" +
			"}\r\n\r\n" +
			" td,  th {\r\n" +
			"    border: 1px solid #ddd;\r\n" +
			"    text-align: left;\r\n" +
			"    padding: 8px;\r\n" +
			"}\r\n\r\n" +
			"tr:nth-child(even){background-color: #f2f2f2}\r\n\r\n" +
			"th {\r\n" +
			"    padding-top: 11px;\r\n" +
			"    padding-bottom: 11px;\r\n" +
			"    background-color: #4CAF50;\r\n" +
			"    color: white;\r\n" +
			"}\r\n" +
			"</style>\r\n\r\n\r\n";


		/// <summary>
		/// Sets up nothing; m and OutFile are expected to be set before ConvertFile runs.
		/// </summary>
		public XmlIntoHierarchicalHtml() { }

		/// <summary>
		/// Converts to html table
		/// </summary>
		/// <returns></returns>
		internal string ConvertFile(bool dry)
		{
			// Get Input file
			string f = m.InputItems[0];

			// Read Body
			var xml = readFileBody(f);

			// Convert to Html
			string html = ConvertXmlToHtmlTable(xml);

			// Save File
			if (!dry)
			{
				this.WriteToFile(this.OutFile, html);
				return "\r\nSaved into " + OutFile;
			}
			else
				return this.CutPreview(html);

		} // ConvertFile 

		/// <summary>
		/// Output File name
		/// </summary>
		public string OutFile { get; internal set; }

		/// <summary>
		/// Converts given xml into html vertical table using recursion
		/// </summary>
		/// <param name="xml"></param>
		/// <returns></returns>
		protected string ConvertXmlToHtmlTable(string xml)
		{
			// Each nested call repeats the style block inside its cell.
			StringBuilder s = new StringBuilder(Style + "\r\n<p><table>\r\n");

			try
			{
				// Each level is parsed again from its string form, so a deep document is
				// serialised and parsed once per level.
				XElement node = XDocument.Parse(xml).Root;

				// Foreach element
				foreach (XElement childEle in node.Elements())
				{
					// Check if node has no child elements
					if (!childEle.HasElements)
					{
						string name = "";

						// Open Row
						s.Append("<tr>");

						// Name.ToString includes the namespace in braces when there is one.
						name = childEle.Name.ToString();
						if (childEle.HasAttributes)
						{
							foreach (XAttribute xAtt in childEle.Attributes())
								name = name + Environment.NewLine + xAtt.Name.ToString() + "=" + xAtt.Value.ToString();

						}

						// The name and the value are HTML-encoded, so markup in the data is shown
						// as text.
						s.Append("<td>" + WebUtility.HtmlEncode(name) + "</td>");
						s.Append("<td>" + WebUtility.HtmlEncode(childEle.Value) + "</td>");

						// Close Row
						s.Append("</tr>");
					}
					else
					{
						// If there are internal elements call this same method with the new parent element as parameter
						string name = "";

						// Open Row
						s.Append("<tr>");

						name = childEle.Name.ToString();
						if (childEle.HasAttributes)
						{
							foreach (XAttribute xAtt in childEle.Attributes())
								name = name + Environment.NewLine + xAtt.Name.ToString() + "=" + xAtt.Value.ToString();

						}

						s.Append("<td>" + WebUtility.HtmlEncode(name) + "</td>");

						// The nested table is not encoded again, because it is already HTML.
						s.Append("<td>" + ConvertXmlToHtmlTable(childEle.ToString()) + "</td>");

						// Close Row
						s.Append("</tr>");
					}
				} // For
				// On a parse error this closing tag is skipped; the message is shown and the error
				// passed on, so no partial HTML is returned.
				s.Append("</table></p>");

			} // Try

			catch (Exception ex)
			{ m.PlayEffect("msg", ex.Message); throw; }

			// Returns the whole output; an error is passed on rather than returning a part.
			return s.ToString();

		} // Method
	}
