namespace Xom.Elements
{
    /// <summary>
    /// Holds a mapped node; Value is null while the node does not exist yet.
    /// </summary>
    public class XomNode<T>
    {
        public T Value { get; set; }

        public XomNode(T value)
        {
            Value = value;
        }
    }
}
