using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace ProductionControl.Local;

/// <summary>One photo attachment on an act, with an editable caption.</summary>
[XmlInclude(typeof(RootLocatedPhotoEntry))]
public class PhotoEntry
{
    [XmlElement("id")] public string Id { get; set; }
    /// <summary>Path relative to the data folder, Paths.Root.</summary>
    [XmlElement("relativePath")] public string RelativePath { get; set; }
    [XmlElement("caption")] public string Caption { get; set; }
    /// <summary>Show the caption under the picture in print; off for photos that speak for themselves.</summary>
    [XmlElement("printCaption")] public bool PrintCaption { get; set; }

    /// <summary>
    /// XmlSerializer requires a public parameterless constructor. XmlInclude lets the derived entry
    /// type round-trip through this base.
    /// </summary>
    public PhotoEntry() { }
}

/// <summary>The derived photo entry that PhotoEntry's XmlInclude names; it adds no members.</summary>
public class RootLocatedPhotoEntry : PhotoEntry
{
}
