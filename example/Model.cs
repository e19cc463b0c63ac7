using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xom.Attributes;
using Xom.Elements;

namespace Xom.Example
{
    /// <summary>
    /// What every model class of the example needs to be mapped and to report its changes.
    /// </summary>
    public abstract class Element : IXomElement
    {
        public IDictionary<string, IXomPropertyInfo> Properties { get; } = new Dictionary<string, IXomPropertyInfo>();
        public object RootNode { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public event XomCollectionChangedEventHandler XomCollectionChanged;

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        protected void RaiseChanges<T>(ObservableCollection<T> list, string name)
        {
            list.CollectionChanged += (sender, e) => XomCollectionChanged?.Invoke(this, name, e);
        }
    }

    /// <summary>
    /// The document: its root element is the library.
    /// </summary>
    public class LibraryFile : Element
    {
        private Library _library;

        [XomBinding("library", false, true, 0, typeof(Library))]
        public Library Library { get => _library; set => Set(ref _library, value); }
    }

    /// <summary>
    /// A library with a name and its books.
    /// </summary>
    public class Library : Element
    {
        private string _name;

        [XomBinding("name", true, true, 0)]
        public string Name { get => _name; set => Set(ref _name, value); }

        [XomBinding("book", false, false, 1, typeof(Book))]
        public ObservableCollection<Book> Books { get; } = new ObservableCollection<Book>();

        public Library()
        {
            RaiseChanges(Books, nameof(Books));
        }
    }

    /// <summary>
    /// A book with its year and title.
    /// </summary>
    public class Book : Element
    {
        private int? _year;
        private string _title;

        [XomBinding("year", true, false, 0)]
        public int? Year { get => _year; set => Set(ref _year, value); }

        [XomBinding("title", false, true, 1)]
        public string Title { get => _title; set => Set(ref _title, value); }
    }
}
