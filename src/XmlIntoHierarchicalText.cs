	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Threading.Tasks;
	using System.Xml.Linq;

	/// <summary>
	/// Converts to hierarchical text view
	/// </summary>
	public class XmlIntoHierarchicalText : BaseFileOps
	{
		/// <summary>
		/// Sets up nothing; m and OutFile are expected to be set before use.
		/// </summary>
		public XmlIntoHierarchicalText() { }

		/// <summary>
		/// Converts to Text
		/// </summary>
		/// <returns></returns>
		internal async Task<string> ConvertFile(bool dry)
		{
			// Get Input file
			string f = m.InputItems[0];

			// Read Body
			var xml = readFileBody(f);

			// Convert to Text
			string txt = ConvertXmlToText(xml);

			// Save File
			if (!dry)
			{
				this.WriteToFile(this.OutFile, txt);
				return "\r\nSaved into " + OutFile;
			}
			else
				return this.CutPreview(txt);

		} // ConvertFile 

		/// <summary>
		/// Output File name
		/// </summary>
		public string OutFile { get; internal set; }

		/// <summary>
		/// Converts given xml into hierarchical text using recursion
		/// </summary>
		/// <param name="xml"></param>
		/// <returns></returns>
		protected string ConvertXmlToText(string xml)
		{
			StringBuilder s = new StringBuilder();

			try
			{
				// On a parse error the message is shown and the error passed on, so nothing is saved.
				XElement node = XDocument.Parse(xml).Root;

				// Foreach element
				foreach (XElement childEle in node.Elements())
				{
					// Check if node has no child elements
					if (!childEle.HasElements)
					{
						string name = "";

						// Attributes are added on new lines after the element name.
						name = childEle.Name.ToString();
						if (childEle.HasAttributes)
						{
							// Attributes follow as "name=value" lines after the name.
							foreach (XAttribute xAtt in childEle.Attributes())
								name = name + Environment.NewLine + xAtt.Name.ToString() + "=" + xAtt.Value.ToString();

						}

						// Add Name
						s.AppendLine("\t" + name + "\t" + childEle.Value);
					}
					else
					{
						string name = "";

						name = childEle.Name.ToString();
						if (childEle.HasAttributes)
						{
							foreach (XAttribute xAtt in childEle.Attributes())
								name = name + Environment.NewLine + xAtt.Name.ToString() + "=" + xAtt.Value.ToString();
						}

						// Add Name
						s.AppendLine("\r\n" + name);

						// Child Element, each of its lines indented one tab more
						s.Append("\t" + ConvertXmlToText(childEle.ToString()).TrimEnd('\r', '\n').Replace("\n", "\n\t") + "\r\n");
					}
				} // For
			} // Try

			catch (Exception ex)
			{ m.PlayEffect("msg", ex.Message); throw; }

			// The tabs between the levels are added by the caller, so nesting depth is shown only
			// by the tabs in front.
			return s.ToString();

		} // Method
	}
