/*
 * Holds a purchase price as amounts keyed by currency ID. FromXml fills it from XML and clears
 * earlier costs first.
 */
using System.Collections.Generic;
using System.Xml;

public class PurchaseCost
{
    public PurchaseCost()
    {
        Costs = new Dictionary<string, int>();
    }

    public Dictionary<string, int> Costs { get; private set; }

    public void FromXml(XmlNode node)
    {
        Costs.Clear();

        System.Xml.XmlNodeList nodes = node.SelectNodes("descendant::currency");
        foreach (System.Xml.XmlNode child in nodes)
        {
            string currId = child.Attributes.GetNamedItem("id").Value;
            if (string.IsNullOrEmpty(currId))
            {
                continue;
            }

            int currAmt = 0;
            // Entries with an empty ID or a non-integer amount are skipped. A repeated ID makes
            // Costs.Add throw.
            if (!int.TryParse(child.InnerXml, out currAmt))
            {
                continue;
            }

            Costs.Add(currId, currAmt);
        }
    }
}
