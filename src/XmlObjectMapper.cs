/*
 * Static entry point. Every Load or Parse creates a new container and stores it in one shared
 * static field, and Save acts on whichever container was stored last, across all callers.
 */
using System;
using System.Xml;
using System.Xml.Linq;

namespace Xom
{
    public static class XmlObjectMapper
    {
        private static IXmlObjectMapper _mapper;

        public static object Load(string filename, Type type)
        {
            _mapper = Create();
            
            return _mapper.Load(filename, type);
        }

        public static object Load(XDocument xmlfile, Type type)
        {
            _mapper = Create();
            
            return _mapper.Load(xmlfile, type);
        }

        public static object Load(XmlDocument xmlnode, Type type)
        {
            _mapper = Create();

            return _mapper.Load(xmlnode, type);
        }

        /// <summary>
        /// Requires an earlier Load or Parse. After a Load with an XmlDocument, the container holds
        /// no XDocument engine and writes nothing.
        /// </summary>
        public static void Save(string filename)
        {
            _mapper.Save(filename);
        }

        public static string Save()
        {
            return _mapper.Save();
        }

        public static object Parse(string text, Type type)
        {
            _mapper = Create();
            return _mapper.Parse(text, type);
        }

        public static IXmlObjectMapper Create()
        {
            return new XmlObjectMapperContainer();
        }
    }
}
