using System.Xml;

/// <summary>
/// An object saved in its own element of the save game, named by RootNodeID.
/// </summary>
public interface ISaveLoadXml
{
    string RootNodeID();
    void OnSaveGame(XmlWriter writer);
    void OnLoadGame(XmlNode node);
}
