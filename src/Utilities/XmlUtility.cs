/*
 * Name lookups the engines use to find a binding's element or attribute below a node. They can
 * optionally ignore case by lowercasing both sides.
 */
using System.Xml;
using Xom.Attributes;

namespace Xom.Utilities
{
	public static class XmlUtility
	{
		/// <summary>
		/// The root itself is never matched. Each child is checked, then each grandchild and its
		/// subtree, before moving to the next child. So for
		/// &lt;A&gt;&lt;B&gt;&lt;X/&gt;&lt;/B&gt;&lt;X/&gt;&lt;/A&gt;, a search from A for X
		/// returns the X inside B.
		/// </summary>
		public static XmlNode GetNodeByName(XmlNode rootNode, string name, bool toLowerCase)
		{
			if (toLowerCase) name = name.ToLower();

			foreach (XmlNode xmlNode in rootNode.ChildNodes)
			{
				var nodeName = xmlNode.Name;
				if (toLowerCase) nodeName = nodeName.ToLower();
				if (nodeName == name) return xmlNode;

				foreach (XmlNode childNode in xmlNode.ChildNodes)
				{
					var childNodeName = childNode.Name;
					if (toLowerCase) childNodeName = childNodeName.ToLower();
					if (childNodeName == name) return childNode;

					var matchingNode = GetNodeByName(childNode, name, toLowerCase);
					if (matchingNode != null) return matchingNode;
				}
			}
			return null;
		}

		/// <summary>
		/// Checks the root's own attributes first and then descends depth-first, so an attribute on
		/// any descendant can match.
		/// </summary>
		public static XmlNode GetAttributeByName(XmlNode rootNode, string name, bool toLowerCase)
		{
			if (toLowerCase) name = name.ToLower();

			if (rootNode.Attributes != null)
			{
				foreach (XmlAttribute xmlAttribute in rootNode.Attributes)
				{
					var attributeName = xmlAttribute.Name;
					if (toLowerCase) attributeName = attributeName.ToLower();
					if (attributeName == name) return xmlAttribute;
				}
			}
			foreach (XmlNode childNode in rootNode.ChildNodes)
			{
				var matchingAttribute = GetAttributeByName(childNode, name, toLowerCase);
				if (matchingAttribute != null) return matchingAttribute;
			}
			return null;
		}

		public static XmlNode GetElementByName(XmlNode rootNode, XomBinding binding, bool toLowerCase)
		{
			if (binding.IsAttribute) return GetAttributeByName(rootNode, binding.XmlName, toLowerCase);
			return GetNodeByName(rootNode, binding.XmlName, toLowerCase);
		}
	}
}
