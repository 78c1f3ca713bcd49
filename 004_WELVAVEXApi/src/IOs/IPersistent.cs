/*
 * Reads attributes from an AnsiStreamReader or an XmlReader and writes them as XML.
 */
using System.Xml;

namespace WELVAVEX.Api.IOs
{
    public interface IPersistent
    {
        void ReadAttributes(AnsiStreamReader reader, bool addedLine);
        void ReadAttribute(XmlReader xml);
        void WriteAttributes(XmlWriter xml);
    }
}
