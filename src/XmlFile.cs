using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

/// <summary>
/// One part of an XML file that XSplitter splits by size: a document whose root copies the source
/// root's name and attributes, and which the splitter fills with the source root's children.
/// </summary>
public class XmlFile
{
	public XDocument document;
	string rootName;
	List<XAttribute> attrs;

	/// <summary>
	/// rootName is the source root's full name ("{namespace}local"), so a root in a namespace,
	/// prefixed or default, stays in it.
	/// </summary>
	public XmlFile(string rootName, IEnumerable<XAttribute> attrs)
	{
		this.rootName = rootName;
		this.attrs = attrs.ToList();
		document = new XDocument(new XElement(XName.Get(rootName), this.attrs));
	}

	/// <summary>
	/// Size in bytes of the part's text as UTF-8.
	/// </summary>
	public long GetSize()
	{
		return Encoding.UTF8.GetByteCount(ToString());
	}

	/// <summary>
	/// The root's children in order, in parts under maxSize bytes each; a child too big for any
	/// part gets a part of its own.
	/// </summary>
	public IEnumerable<XmlFile> Split(int maxSize)
	{
		var parts = new List<XmlFile>();
		var part = new XmlFile(rootName, attrs);
		foreach (var e in document.Root.Elements())
		{
			var c = new XElement(e);
			part.document.Root.Add(c);
			if (part.GetSize() >= maxSize && part.document.Root.Elements().Count() > 1)
			{
				c.Remove();
				parts.Add(part);
				part = new XmlFile(rootName, attrs);
				part.document.Root.Add(c);
			}
		}
		parts.Add(part);
		return parts;
	}

	public override string ToString()
	{
		return document.ToString();
	}
}
