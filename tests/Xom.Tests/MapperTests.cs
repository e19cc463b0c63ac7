/*
 * Runs parsing, file and XDocument loading, in-place loading of a caller's XmlDocument and saving
 * through the static XmlObjectMapper, and checks the depth-first look-up helpers of XmlUtility.
 * Most tests call Parse, which leaves the parsed document as the mapper's current one. A later
 * Save without arguments then returns that document with the edits made to the returned objects.
 * Mappers from Create are checked to keep separate documents.
 */
using System.IO;
using System.Xml;
using System.Xml.Linq;
using Xom.Attributes;
using Xom.Utilities;
using Xunit;

namespace Xom.Tests
{
    /// <summary>
    /// Loading, parsing, saving and the node look-up helpers, through XmlObjectMapper as a caller uses it.
    /// </summary>
    public class MapperTests
    {
        /// <summary>
        /// Covers each mapping kind: an attribute and text on address, a first book with every
        /// attribute plus title and year, and a second book without isbn, lent and year but with a
        /// note.
        /// </summary>
        public const string Xml = "<library name=\"City\"><address city=\"Bath\">Main St</address>"
            + "<book isbn=\"1\" lent=\"true\" genre=\"Novel\"><title>Emma</title><year>1815</year></book>"
            + "<book genre=\"Poetry\"><title>Odes</title><note>n</note></book></library>";

        public static Library Parse(string xml = Xml)
        {
            return ((LibraryDocument) XmlObjectMapper.Parse(xml, typeof(LibraryDocument))).Library;
        }

        [Fact]
        public void ParseMapsAttributesElementsTextNestedObjectsAndLists()
        {
            var library = Parse();

            Assert.Equal("City", library.Name);
            Assert.Equal("Bath", library.Address.City);
            Assert.Equal("Main St", library.Address.Text);
            Assert.Equal(2, library.Books.Count);
            var emma = library.Books[0];
            // lent="true" becomes the bool true and genre="Novel" the enum value, while the absent
            // note stays null.
            Assert.Equal(("1", true, Genre.Novel, "Emma", 1815, null), (emma.Isbn, emma.Lent, emma.Genre, emma.Title, emma.Year, emma.Note));
            var odes = library.Books[1];
            Assert.Equal((null, false, Genre.Poetry, "Odes", null, "n"), (odes.Isbn, odes.Lent, odes.Genre, odes.Title, odes.Year, odes.Note));
        }

        [Fact]
        public void ParseConvertsBadAndEmptyValuesAndToleratesAMissingRequiredNode()
        {
            // An empty isbn stays an empty string, while an empty lent, the unknown genre Epic and
            // the year abc come out as false or null; the required title is missing from both
            // books without a failure.
            var books = Parse("<library><book isbn=\"\" lent=\"\" genre=\"Epic\"><year>abc</year></book><book><year/></book></library>").Books;

            Assert.Equal(("", false, null, null, null), (books[0].Isbn, books[0].Lent, books[0].Genre, books[0].Title, books[0].Year));
            Assert.Null(books[1].Year);
        }

        [Fact]
        public void LoadReadsAFile()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, Xml);

            var document = (LibraryDocument) XmlObjectMapper.Load(path, typeof(LibraryDocument));

            Assert.Equal("Emma", document.Library.Books[0].Title);
        }

        [Fact]
        public void LoadReadsAnXDocument()
        {
            var document = (LibraryDocument) XmlObjectMapper.Load(XDocument.Parse(Xml), typeof(LibraryDocument));

            Assert.Equal("Bath", document.Library.Address.City);
        }

        [Fact]
        public void LoadOfAnXmlDocumentWritesChangesIntoItAndSavesNothing()
        {
            var xml = new XmlDocument();
            xml.LoadXml(Xml);

            // The objects write into the caller's own document, and the test expects Save without
            // arguments to return null afterwards.
            var document = (LibraryDocument) XmlObjectMapper.Load(xml, typeof(LibraryDocument));
            document.Library.Books[0].Title = "Persuasion";

            Assert.Equal("Persuasion", xml.SelectSingleNode("/library/book/title").InnerText);
            Assert.Null(XmlObjectMapper.Save());
        }

        [Fact]
        public void SaveReturnsAndWritesTheDocumentWithItsChanges()
        {
            var library = Parse();
            library.Name = "Town";
            library.Books[1].Title = "Lamia";

            var saved = XmlObjectMapper.Save();
            var path = Path.GetTempFileName();
            XmlObjectMapper.Save(path);

            // The saved text equals the input except for the two edits, so attribute order and the
            // lack of indentation are kept.
            Assert.Equal(Xml.Replace("City", "Town").Replace("Odes", "Lamia"), saved);
            // Reloading the file and printing it unformatted compares its content, whatever layout
            // the file writer used.
            Assert.Equal(saved, XDocument.Load(path).ToString(SaveOptions.DisableFormatting));
        }

        [Fact]
        public void CreatedMappersEachSaveTheirOwnDocument()
        {
            var first = XmlObjectMapper.Create();
            var second = XmlObjectMapper.Create();
            var one = (LibraryDocument) first.Parse("<library name=\"One\"/>", typeof(LibraryDocument));
            second.Parse("<library name=\"Two\"/>", typeof(LibraryDocument));

            one.Library.Name = "First";

            // Edits through the first mapper leave the second document as parsed; an empty element
            // is written self-closing with a space.
            Assert.Equal("<library name=\"First\" />", first.Save());
            Assert.Equal("<library name=\"Two\" />", second.Save());
        }

        [Fact]
        public void LookUpHelpersSearchDepthFirstBelowTheNode()
        {
            var xml = new XmlDocument();
            xml.LoadXml("<a id=\"0\"><b><C id=\"1\"><d/></C></b><d id=\"2\"/></a>");
            var root = xml.DocumentElement;

            // The search starts below the given node, so the root a is not found by its own name.
            Assert.Null(XmlUtility.GetNodeByName(root, "a", false));
            // Depth-first order finds the d nested in C under b before the later sibling d, so its
            // grandparent is b.
            Assert.Equal("b", XmlUtility.GetNodeByName(root, "d", false).ParentNode.ParentNode.Name);
            Assert.Null(XmlUtility.GetNodeByName(root, "c", false));
            // With the last flag false the match is case-sensitive and c misses C; with it true
            // the case is ignored.
            Assert.Equal("C", XmlUtility.GetNodeByName(root, "c", true).Name);
            Assert.Equal("0", XmlUtility.GetAttributeByName(root, "id", false).Value);
            // Attributes are looked up on the node itself (id 0 on a) and below it: b has no id,
            // so the case-insensitive ID finds the one on C.
            Assert.Equal("1", XmlUtility.GetAttributeByName(root.FirstChild, "ID", true).Value);
            // An attribute binding returns the attribute node, here id on the last d, and an
            // element binding returns an element.
            Assert.Equal("2", XmlUtility.GetElementByName(root.LastChild, new XomBinding("id", true, false, 0), false).Value);
            Assert.Equal("d", XmlUtility.GetElementByName(root, new XomBinding("d", false, false, 0), false).Name);
        }
    }
}
