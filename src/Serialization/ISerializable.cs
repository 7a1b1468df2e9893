/*
 * Something that writes itself to an XML text writer.
 */
using System.Xml;

namespace Miyagi.Serialization
{
    public interface ISerializable
    {
        void Serialize(XmlTextWriter xtw);
    }
}
