/*
 * Converts between XElement and XmlNode: ToXmlNode loads the element into a new XmlDocument and
 * returns its root, while ToXElement reparses the node's outer XML.
 */
using System.Xml;
using System.Xml.Linq;

public static class ExtXml
{
    public static XmlNode ToXmlNode(this XElement element)
    {
        XmlDocument doc = new XmlDocument();
        using (XmlReader reader = element.CreateReader())
        {
            doc.Load(reader);
        }
        return doc.DocumentElement;
    }

    public static XElement ToXElement(this XmlNode node)
    {
        return XElement.Parse(node.OuterXml);
    }
}
