/*
 * Defines the test model: a base class that holds the node map and node slot the engine fills and
 * raises the change events it listens to, plus a document, library, address, book and author tree
 * bound through XomBinding. As the tests bear out, a binding gives a name, whether it is an
 * attribute, whether it is required and a declared order, plus the element type for nested objects
 * and lists. Tests run one at a time because they share the static mapper and its current
 * document.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xom.Attributes;
using Xom.Elements;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Xom.Tests
{
    /// <summary>
    /// The tests' model classes, written as a caller writes them.
    /// </summary>
    public abstract class Model : IXomElement
    {
        public IDictionary<string, IXomPropertyInfo> Properties { get; } = new Dictionary<string, IXomPropertyInfo>();
        public object RootNode { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public event XomCollectionChangedEventHandler XomCollectionChanged;

        /// <summary>
        /// Assigns and raises PropertyChanged every time, even for an unchanged value, so each set
        /// reaches the engine.
        /// </summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Creates a list whose changes are forwarded with the given property name, which nameof at
        /// the call sites keeps equal to the bound property's name.
        /// </summary>
        protected ObservableCollection<T> List<T>(string name)
        {
            var list = new ObservableCollection<T>();
            list.CollectionChanged += (s, e) => XomCollectionChanged?.Invoke(this, name, e);
            return list;
        }
    }

    public enum Genre { Novel, Poetry }

    /// <summary>
    /// Stands for the whole document.
    /// </summary>
    public class LibraryDocument : Model
    {
        private Library _library;
        [XomBinding("library", false, true, 0, typeof(Library))]
        public Library Library { get => _library; set => Set(ref _library, value); }
    }

    public class Library : Model
    {
        private string _name;
        private Address _address;
        [XomBinding("name", true, true, 0)]
        public string Name { get => _name; set => Set(ref _name, value); }
        [XomBinding("address", false, false, 1, typeof(Address))]
        public Address Address { get => _address; set => Set(ref _address, value); }
        [XomBinding("book", false, false, 2, typeof(Book))]
        public ObservableCollection<Book> Books { get; }

        public Library() { Books = List<Book>(nameof(Books)); }
    }

    public class Address : Model
    {
        private string _city, _text;
        [XomBinding("city", true, false, 0)]
        public string City { get => _city; set => Set(ref _city, value); }
        /// <summary>
        /// The empty name binds the address element's own text, Main St in the shared sample.
        /// </summary>
        [XomBinding("", false, false, 1)]
        public string Text { get => _text; set => Set(ref _text, value); }
    }

    public class Book : Model
    {
        private string _isbn, _title, _note;
        /// <summary>
        /// Not nullable, so a missing lent reads as false and new books are written with
        /// lent="false".
        /// </summary>
        private bool _lent;
        /// <summary>
        /// Nullable, so an unknown genre such as Epic can read as null.
        /// </summary>
        private Genre? _genre;
        private int? _year;
        [XomBinding("isbn", true, false, 0)]
        public string Isbn { get => _isbn; set => Set(ref _isbn, value); }
        [XomBinding("lent", true, false, 1)]
        public bool Lent { get => _lent; set => Set(ref _lent, value); }
        [XomBinding("genre", true, false, 2)]
        public Genre? Genre { get => _genre; set => Set(ref _genre, value); }
        [XomBinding("title", false, true, 3)]
        public string Title { get => _title; set => Set(ref _title, value); }
        [XomBinding("year", false, false, 4)]
        public int? Year { get => _year; set => Set(ref _year, value); }
        [XomBinding("note", false, false, 5)]
        public string Note { get => _note; set => Set(ref _note, value); }
        [XomBinding("author", false, false, 6, typeof(Author))]
        public ObservableCollection<Author> Authors { get; }

        public Book() { Authors = List<Author>(nameof(Authors)); }
    }

    public class Author : Model
    {
        private string _name;
        [XomBinding("", false, false, 0)]
        public string Name { get => _name; set => Set(ref _name, value); }
    }
}
