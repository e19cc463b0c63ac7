using System;
using System.Xml;
using System.Xml.Linq;

namespace Xom
{
    /// <summary>
    /// Loads or parses XML into model objects and saves the document with the changes made since.
    /// </summary>
    public interface IXmlObjectMapper
    {
        object Load(string filename, Type type);
        object Load(XDocument xmlfile, Type type);
        object Load(XmlNode xmlnode, Type type);
        void Save(string filename);
        string Save();
        object Parse(string text, Type type);
    }
}
