/*
 * Checks that setting properties and changing lists on mapped objects rewrites the document.
 * Values go into existing nodes, missing nodes are created once in declared order, null removes or
 * empties nodes, and nodes inside a wrapping element are still reached. One test drives
 * XmlDocumentEngine directly to check its content-changed event.
 */
using System.Collections.Specialized;
using System.Xml;
using Xom.Engine;
using Xunit;

namespace Xom.Tests
{
    /// <summary>
    /// Property and list changes written back into the document.
    /// </summary>
    public class WriteBackTests
    {
        [Fact]
        public void PropertyChangesAreWrittenIntoTheirNodes()
        {
            var library = MapperTests.Parse();
            library.Name = "Town";
            library.Address.Text = "High St";
            library.Books[0].Year = 1816;
            // The bool is written as lowercase false.
            library.Books[0].Lent = false;

            Assert.Equal("<library name=\"Town\"><address city=\"Bath\">High St</address>"
                + "<book isbn=\"1\" lent=\"false\" genre=\"Novel\"><title>Emma</title><year>1816</year></book>"
                + "<book genre=\"Poetry\"><title>Odes</title><note>n</note></book></library>", XmlObjectMapper.Save());
        }

        [Fact]
        public void ListChangesAddInsertAndRemoveElements()
        {
            var library = MapperTests.Parse("<library><book><title>B</title></book></library>");
            library.Books.Add(new Book { Title = "C", Year = 3 });
            library.Books.Insert(0, new Book { Isbn = "a", Title = "A" });
            // Books go from [B] to [B, C], then [A, B, C], and RemoveAt(1) drops B, leaving A and
            // C with their written defaults such as lent="false".
            library.Books.RemoveAt(1);

            Assert.Equal("<library><book isbn=\"a\" lent=\"false\"><title>A</title></book>"
                + "<book lent=\"false\"><title>C</title><year>3</year></book></library>", XmlObjectMapper.Save());
            // An inserted book stays bound, so later edits reach its element.
            library.Books[0].Title = "A2";
            Assert.Contains("<title>A2</title>", XmlObjectMapper.Save());

            var book = new Book { Title = "D" };
            book.Authors.Add(new Author { Name = "Ann" });
            library.Books.Add(book);
            // Authors added before and after the book joins the list both end up in its element.
            book.Authors.Add(new Author { Name = "Bo" });
            Assert.EndsWith("<book lent=\"false\"><title>D</title><author>Ann</author><author>Bo</author></book></library>", XmlObjectMapper.Save());
        }

        [Fact]
        public void ChangesReachNodesFoundInsideAWrappingElement()
        {
            // The address and book sit inside branch rather than directly under library; new books
            // go beside the existing one inside branch.
            var library = MapperTests.Parse("<library><branch><address city=\"Bath\"/><book><title>B</title></book></branch></library>");
            library.Books.Add(new Book { Title = "C" });
            library.Books.Insert(0, new Book { Title = "A" });
            library.Books.RemoveAt(1);
            library.Address = new Address { City = "York" };
            // Replacing and then clearing the address leaves no address element at all.
            library.Address = null;

            Assert.Equal("<library><branch><book lent=\"false\"><title>A</title></book>"
                + "<book lent=\"false\"><title>C</title></book></branch></library>", XmlObjectMapper.Save());
        }

        [Fact]
        public void EngineRaisesContentChangedWithTheDocument()
        {
            var engine = new XmlDocumentEngine();
            var xml = new XmlDocument();
            xml.LoadXml(MapperTests.Xml);
            XmlDocument changed = null;
            engine.OnXmlDocumentContentChanged += document => changed = document;

            // A null document or a null type gives null instead of a mapping.
            Assert.Null(engine.StartMapping(null, typeof(LibraryDocument)));
            Assert.Null(engine.StartMapping(xml, null));
            var library = ((LibraryDocument) engine.StartMapping(xml, typeof(LibraryDocument))).Library;
            // Mapping alone raises no content change; only the later Note edit does, passing the
            // same document.
            Assert.Null(changed);
            library.Books[1].Note = "m";

            Assert.Same(xml, changed);
            Assert.Equal("m", xml.SelectSingleNode("//note").InnerText);
        }

        [Fact]
        public void MissingNodesSetTwiceAreCreatedOnceAtTheirDeclaredPlace()
        {
            var library = MapperTests.Parse("<library name=\"City\"><book genre=\"Poetry\"><title>Odes</title><note>n</note></book></library>");
            var book = library.Books[0];
            book.Year = 1819;
            // Year is absent, so the first set creates the element and the second only rewrites
            // it; it lands before note, whose order 5 follows year's 4.
            book.Year = 1820;
            book.Isbn = "1";
            // isbn likewise becomes a single attribute, placed ahead of genre by its order.
            book.Isbn = "2";
            library.Address = new Address { City = "Bath", Text = "Main St" };
            // Replacing the address leaves one element with the new city and without Main St,
            // placed before book by its order.
            library.Address = new Address { City = "York" };
            library.Address.Text = "High St";

            Assert.Equal("<library name=\"City\"><address city=\"York\">High St</address>"
                + "<book isbn=\"2\" genre=\"Poetry\"><title>Odes</title><year>1820</year><note>n</note></book></library>", XmlObjectMapper.Save());
        }

        [Fact]
        public void NullRemovesAnOptionalNodeAndEmptiesARequiredOne()
        {
            var library = MapperTests.Parse();
            // name and title are required, so null and the empty string leave them present but
            // empty, while the optional isbn and note are removed.
            library.Name = null;
            library.Books[0].Isbn = null;
            library.Books[0].Title = "";
            library.Books[1].Note = null;

            Assert.Equal("<library name=\"\"><address city=\"Bath\">Main St</address>"
                + "<book lent=\"true\" genre=\"Novel\"><title></title><year>1815</year></book>"
                + "<book genre=\"Poetry\"><title>Odes</title></book></library>", XmlObjectMapper.Save());
        }
    }
}
