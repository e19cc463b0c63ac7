using System;
using System.IO;
using Xom;
using Xom.Example;

// Loads library.xml (or the file given as the first argument), prints it, changes it and saves it.
var path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "library.xml");
var library = ((LibraryFile) XmlObjectMapper.Load(path, typeof(LibraryFile))).Library;

Console.WriteLine("Library: " + library.Name);
foreach (var book in library.Books) Console.WriteLine("  " + book.Title + " (" + book.Year + ")");

library.Name = "Town Library";
library.Books.Add(new Book { Title = "Persuasion", Year = 1817 });
library.Books.RemoveAt(1);

Console.WriteLine(XmlObjectMapper.Save());
