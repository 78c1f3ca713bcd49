/*
 * Base for settings stored as a "run" XML element. Reading moves to the next "run" sibling when
 * not already on one, then lets the subclass read attributes; Write wraps the subclass's
 * attributes in that element.
 */
using System.Xml;

namespace WELVAVEX.Api.IOs
{
	public abstract class RunSettings
	{
		internal RunSettings()
		{
		}
		internal RunSettings(XmlReader xml)
		{
			if (xml.Name != "run")
			{
				xml.ReadToNextSibling("run");
			}
			ReadAttributes(xml);
		}
		internal void Write(XmlWriter xml)
		{
			xml.WriteStartElement("run");
			WriteAttributes(xml);
			xml.WriteEndElement();
		}
		protected abstract void ReadAttributes(XmlReader xml);
		internal abstract void WriteAttributes(XmlWriter xml);
	}
}
