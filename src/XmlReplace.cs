/// <summary>
/// Creates a navigator on the given XPathDocument, selects "element" from it and returns that same
/// document.
/// </summary>
public class XmlReplace
{
    public System.Xml.XPath.XPathDocument ReplaceAttributes(System.Xml.XPath.XPathDocument doc, string attrName, int amount) {
        var nav = doc.CreateNavigator();
        nav.MoveToFirst();
        nav.Select("element");
        return doc;
    }
}
