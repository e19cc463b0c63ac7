using System.Reflection;

namespace Xom.Elements
{
    /// <summary>
    /// A bound property of a model object.
    /// </summary>
    public interface IXomPropertyInfo
    {
        PropertyInfo Info { get; }
    }

    /// <summary>
    /// A bound property with the node that it is mapped to.
    /// </summary>
    public interface IXomPropertyInfo<T> : IXomPropertyInfo
    {
        XomNode<T> Node { get; }
    }
}
