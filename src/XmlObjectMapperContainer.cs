/*
 * Chooses an engine for each load: file paths, XDocuments and text go to XDocumentEngine, and
 * XmlNodes go to XmlDocumentEngine. Each load replaces the engine it uses, and saving only works
 * through the XDocument engine, so Save reflects the latest XDocument-based load.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using Xom.Engine;

namespace Xom
{
    public class XmlObjectMapperContainer : IXmlObjectMapper
    {
        private XmlDocumentEngine _xmlDocumentEngine;
        private XDocumentEngine _xDocumentEngine;


        public object Load(string filename, Type type)
        {
            CreateXDocumentEngine();
            
            return _xDocumentEngine.Load(filename, type);
        }

        public object Load(XDocument xmlfile, Type type)
        {
            CreateXDocumentEngine();

            return _xDocumentEngine.Load(xmlfile, type);
        }

        /// <summary>
        /// Passing an XmlDocument maps from the document node itself, so the bindings search the
        /// whole document.
        /// </summary>
        public object Load(XmlNode xmlnode, Type type)
        {
            CreateXmlDocumentEngine();

            return _xmlDocumentEngine.StartMapping(xmlnode, type);
        }

        public void Save(string filename)
        {
            if (_xDocumentEngine != null)
            {
                _xDocumentEngine.Save(filename);
            }
        }

        public string Save()
        {
            if (_xDocumentEngine != null)
            {
                return (_xDocumentEngine.Save());
            }
            else
            {
                return null;
            }
        }

        public object Parse(string text, Type type)
        {
            CreateXDocumentEngine();

            return _xDocumentEngine.Parse(text, type);
        }

        private void CreateXDocumentEngine()
        {
            _xDocumentEngine = new XDocumentEngine();
        }

        private void CreateXmlDocumentEngine()
        {
            _xmlDocumentEngine = new XmlDocumentEngine();
            // Dropping the XDocument engine makes Save do nothing and return null after an XmlNode
            // load, instead of saving an earlier load.
            _xDocumentEngine = null;
        }
    }
}
