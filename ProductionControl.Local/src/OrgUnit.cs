/*
 * An organization unit stored by XmlSerializer under lowercase element names; units with an empty
 * ParentId serve as roots, and only ParentId and Name raise PropertyChanged when set, even if the
 * value is unchanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace ProductionControl.Local
{
public class OrgUnit : INotifyPropertyChanged
{
    string name;
    string parentId;
    public event PropertyChangedEventHandler PropertyChanged;
    void Notify([CallerMemberName] string name = null)
    {
        // The handler is read into a local once, so the null check and the call use the same
        // value.
        PropertyChangedEventHandler handler = PropertyChanged;
        if (handler != null) handler(this, new PropertyChangedEventArgs(name));
    }

    [XmlElement("id")] public string Id { get; set; }
    [XmlElement("parentId")]
    public string ParentId { get { return parentId; } set { parentId = value; Notify(); } }
    [XmlElement("name")]
    public string Name { get { return name; } set { name = value; Notify(); } }
    [XmlElement("externalId")] public string ExternalId { get; set; }
    [XmlElement("externalSource")] public string ExternalSource { get; set; }
}
}
