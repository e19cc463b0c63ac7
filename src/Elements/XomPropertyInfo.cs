using System.Reflection;

namespace Xom.Elements
{
    /// <summary>
    /// Pairs a model object's property with the node that it is mapped to.
    /// </summary>
    public class XomPropertyInfo<T> : IXomPropertyInfo<T>
    {
        public PropertyInfo Info { get; private set; }
        public XomNode<T> Node { get; private set; }

        public XomPropertyInfo(PropertyInfo info, XomNode<T> node)
        {
            Info = info;
            Node = node;
        }
    }
}
