using System.Xml;

namespace FendeLio
{
    /// <summary>
    /// Own interface in FendeLio, distinct from System.Xml.Serialization.IXmlSerializable; it only
    /// writes, with no read counterpart.
    /// </summary>
    public interface IXmlSerializable
    {
        void WriteToXml(XmlWriter writer);
    }

    public interface IXmlSerializableEx : IXmlSerializable
    {
        /// <summary>
        /// Overload lets the caller pick the enclosing element name, so one type can be written
        /// under different tags.
        /// </summary>
        void WriteToXml(XmlWriter writer, string elemName);
    }
}
