/*
 * Pairs a reflected property with the XomBinding found on it.
 */
using System.Reflection;
using Xom.Attributes;

namespace Xom.Engine
{
	public class MappedPropertyInfo
	{
		public PropertyInfo Info { get; set; }
		public XomBinding Binding { get; set; }
	}
}
