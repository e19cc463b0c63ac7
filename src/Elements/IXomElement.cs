using System.Collections.Generic;
using System.ComponentModel;

namespace Xom.Elements
{
    /// <summary>
    /// A mapped model object: the engine fills Properties with each bound property's node, keeps
    /// the object's own node in RootNode and writes back what PropertyChanged and
    /// XomCollectionChanged report.
    /// </summary>
    public interface IXomElement : INotifyPropertyChanged
    {
        IDictionary<string, IXomPropertyInfo> Properties { get; }
        object RootNode { get; set; }
        event XomCollectionChangedEventHandler XomCollectionChanged;
    }
}
