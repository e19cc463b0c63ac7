using System;
using System.Xml;
using System.Xml.Linq;

namespace Xom.Engine
{
	/// <summary>
	/// Loads a file, an XDocument or text into an XmlDocument of its own, maps that document and
	/// saves it with every change made since.
	/// </summary>
	public class XDocumentEngine : XmlDocumentEngine
	{
		private XmlDocument _document;

		public object Load(string filename, Type type)
		{
			_document = new XmlDocument();
			_document.Load(filename);
			return StartMapping(_document, type);
		}

		public object Load(XDocument xmlfile, Type type)
		{
			_document = new XmlDocument();
			using (var reader = xmlfile.CreateReader()) _document.Load(reader);
			return StartMapping(_document, type);
		}

		public object Parse(string text, Type type)
		{
			_document = new XmlDocument();
			_document.LoadXml(text);
			return StartMapping(_document, type);
		}

		public void Save(string filename)
		{
			_document.Save(filename);
		}

		public string Save()
		{
			return _document.OuterXml;
		}
	}
}
