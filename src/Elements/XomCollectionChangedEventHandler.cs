using System.Collections.Specialized;

namespace Xom.Elements
{
    /// <summary>
    /// Raised by a model object when one of its list properties changes, with that property's name.
    /// </summary>
    public delegate void XomCollectionChangedEventHandler(IXomElement sender, string propertyName, NotifyCollectionChangedEventArgs e);
}
