/*
 * Entity component with no behavior of its own; loading and XML setup go straight to the base
 * class.
 */
using System.Xml;

public class CPictureFrame : EntityComponent {
    public CPictureFrame() { }

    public override void OnLoaded() {
        base.OnLoaded();
    }

    public override bool SetFromXml(XmlElement element) {
        if(!base.SetFromXml(element)) { return false; }

        return true;
    }
}
