/*
 * Maps an XmlNode tree onto IXomElement objects by reflection and then keeps the two in step.
 * During mapping, each object records the XmlNode each mapped property came from. Afterwards the
 * engine listens to the object's PropertyChanged and XomCollectionChanged events to create,
 * rewrite or remove the matching XML nodes. New nodes are placed in the order of the type's sorted
 * bindings, and each write raises OnXmlDocumentContentChanged with the owner document. The TRACE
 * symbol keeps the Trace warning calls compiled in.
 */
#define TRACE

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using Xom.Attributes;
using Xom.Elements;
using Xom.Utilities;

namespace Xom.Engine
{
	public class XmlDocumentEngine : XomEngine
	{
		/// <summary>
		/// Handlers receive the owner document of the node that was just changed, not the changed
		/// node itself.
		/// </summary>
		public delegate void XmlDocumentChangedEventHandler(XmlDocument xmlFile);

		public event XmlDocumentChangedEventHandler OnXmlDocumentContentChanged;

		/// <summary>
		/// Returns null when either argument is null. Otherwise it creates an instance of target,
		/// which must implement IXomElement, binds it recursively to source and returns it already
		/// wired for write-back.
		/// </summary>
		public object StartMapping(XmlNode source, Type target)
		{
			if (source == null) return null;
			if (target == null) return null;

			var element = CreateNewXomElement(target) as IXomElement;

			CreateElementBinding(source, element, target);

			return element;
		}

		/// <summary>
		/// Handles each mapped property in SequenceIndex order: it finds the property's node,
		/// stores the converted value or nested object, and records the node in element.Properties.
		/// A binding with an empty XmlName maps to source itself, so the property reads the
		/// element's own text.
		/// </summary>
		private void CreateElementBinding(XmlNode source, IXomElement element, Type objectType)
		{
			var propertyBindings = GetOrAddTypeProperties(objectType);
			foreach (var mappedProperty in propertyBindings)
			{
				var matchingXmlNode = source;

				if (!string.IsNullOrEmpty(mappedProperty.Binding.XmlName))
				{
					// The lookup is case-sensitive and searches all descendants, not only direct
					// children, so the first same-named node found anywhere below source wins.
					matchingXmlNode = XmlUtility.GetElementByName(source, mappedProperty.Binding, false);
				}

				// A missing node leaves the property at its current value but still records an
				// entry with a null node, which lets a later assignment create the node.
				if (matchingXmlNode == null)
				{
					if (mappedProperty.Binding.IsRequired)
					{
						Trace.TraceWarning("Can't find xml element " + mappedProperty.Binding.XmlName + " in " + source.Name);
					}
					element.Properties.Add(mappedProperty.Info.Name,
						new XomPropertyInfo<XmlNode>(mappedProperty.Info, new XomNode<XmlNode>(null)));
					continue;
				}

				// Attributes and text nodes carry a Value but elements do not. For <Age>42</Age>,
				// Value is null and InnerText gives "42".
				var xmlValue = string.IsNullOrEmpty(matchingXmlNode.Value) ? matchingXmlNode.InnerText : matchingXmlNode.Value;

				if (mappedProperty.Binding.ObjectType != null)
				{
					// A generic property type is treated as a list: every child of the first
					// match's parent that has the same name becomes one item.
					if (mappedProperty.Info.PropertyType.IsGenericType)
					{
						CreateElementListBinding(matchingXmlNode.ParentNode, element, mappedProperty);
					}
					else
					{
						// A nested object that is not a list is built and bound against the
						// matched node, then assigned to the property.
						var elementNode = CreateNewXomElement(mappedProperty.Binding.ObjectType) as IXomElement;

						CreateElementBinding(matchingXmlNode, elementNode, mappedProperty.Binding.ObjectType);
						mappedProperty.Info.SetValue(element, elementNode, null);
					}
				}
				else
				{
					// Plain values go through ConvertXmlValueToObject, so text that cannot be
					// parsed becomes a default or null instead of throwing.
					mappedProperty.Info.SetValue(element, ConvertXmlValueToObject(xmlValue, mappedProperty.Info.PropertyType), null);
				}
				element.Properties.Add(mappedProperty.Info.Name, new XomPropertyInfo<XmlNode>(mappedProperty.Info, new XomNode<XmlNode>(matchingXmlNode)));
			}

			// The handlers are attached only after every property is set, so the SetValue calls
			// and list additions above are not written back into the document. RootNode must also
			// be in place before any later change arrives.
			element.PropertyChanged += OnXomElementPropertyChanged;
			element.RootNode = new XomNode<XmlNode>(source);
			element.XomCollectionChanged += OnXomCollectionChanged;
		}

		/// <summary>
		/// Only Add and Remove actions are handled, and only the first item of NewItems or
		/// OldItems. Multi-item, Replace, Move and Reset changes leave the XML untouched.
		/// </summary>
		private void OnXomCollectionChanged(IXomElement sender, string propertyName, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			switch (notifyCollectionChangedEventArgs.Action)
			{
				case NotifyCollectionChangedAction.Add:
					var newItem = notifyCollectionChangedEventArgs.NewItems[0] as IXomElement;
					AddXomElementToList(sender, propertyName, newItem, notifyCollectionChangedEventArgs.NewStartingIndex);
					break;
				case NotifyCollectionChangedAction.Remove:
					var oldItem = notifyCollectionChangedEventArgs.OldItems[0] as IXomElement;
					RemoveXomElementFromList(sender, oldItem);
					break;
			}
		}

		/// <summary>
		/// Builds a node for the added item and places it among the list's existing nodes according
		/// to the item's index; that build also wires the item for write-back. Nothing happens if
		/// the property is unmapped or does not hold an IList.
		/// </summary>
		private void AddXomElementToList(IXomElement parent, string propertyName, IXomElement element, int index)
		{
			if (!parent.Properties.ContainsKey(propertyName)) return;

			var collection = parent.Properties[propertyName].Info.GetValue(parent, null) as IList;
			if (collection == null) return;

			//
			// Add node after root node was already created.
			//

			var propertyBinding = GetPropertyBinding(parent.GetType(), propertyName);

			// The node is named after the list property's XmlName and created in the parent's
			// document, but it is not attached anywhere yet.
			var xmlNode = CreateNewXmlElementFromObject(element, ((XomNode<XmlNode>) parent.RootNode).Value.OwnerDocument,
	                                         propertyBinding.XmlName);

			// Null here means the item was null or the binding has no XmlName.
			if (xmlNode == null) return;

			//
			// Add element to collection / list
			//

			if (index >= collection.Count - 1)
			{
				// A trailing item is appended beside the item before it, which may sit in a
				// wrapping element; the first item goes under the parent's own node.
				var previousNode = index > 0 ? collection[index - 1] as IXomElement : null;
				// This branch runs when the collection, which already holds the new item, has it
				// last. With two items present, adding at the end gives Count 3 and index 2, so
				// the node is appended. Adding to an empty list gives index 0, and the parent's
				// own node becomes the container.
				var container = previousNode == null ? ((XomNode<XmlNode>) parent.RootNode).Value : ((XomNode<XmlNode>) previousNode.RootNode).Value.ParentNode;
				container.AppendChild(xmlNode);
			}
			else
			{
				// The new item's node is placed before the node of the item following it in the
				// list.
				var nextNode = collection[index + 1] as IXomElement;
				// Insertion needs the following item to be mapped; if that item has no root node,
				// nothing is written and no event is raised.
				if (nextNode == null || nextNode.RootNode == null) return;

				((XomNode<XmlNode>) nextNode.RootNode).Value.ParentNode.InsertBefore(xmlNode, ((XomNode<XmlNode>) nextNode.RootNode).Value);
			}

			RaiseXmlContentChanged(((XomNode<XmlNode>) parent.RootNode).Value.OwnerDocument);
		}

		/// <summary>
		/// Detaches the removed item's node from whatever parent it has now, and does nothing if
		/// either object was never mapped.
		/// </summary>
		private void RemoveXomElementFromList(IXomElement parent, IXomElement element)
		{
			if (element == null || element.RootNode == null) return;
			if (parent == null || parent.RootNode == null) return;

			((XomNode<XmlNode>) element.RootNode).Value.ParentNode.RemoveChild(((XomNode<XmlNode>) element.RootNode).Value);
			RaiseXmlContentChanged(((XomNode<XmlNode>) parent.RootNode).Value.OwnerDocument);
		}

		/// <summary>
		/// Writes one property change back to the document. The new value is read from the property
		/// by reflection, and the node is the one recorded at mapping or at the last write.
		/// Property names that are not mapped are ignored.
		/// </summary>
		private void OnXomElementPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			var element = sender as IXomElement;
			if (element == null) return;
			if (!element.Properties.ContainsKey(propertyChangedEventArgs.PropertyName)) return;

			var newValue = element.Properties[propertyChangedEventArgs.PropertyName].Info.GetValue(sender, null);
			var xmlNode = ((IXomPropertyInfo<XmlNode>)element.Properties[propertyChangedEventArgs.PropertyName]).Node.Value;

			var propertyBinding = GetPropertyBinding(sender.GetType(), propertyChangedEventArgs.PropertyName);
			if (propertyBinding == null) return;

			//
			// Create xml node if it doesn't exist yet.
			//

			if (xmlNode == null && newValue != null)
			{
				// Only a non-null value creates a node, and that node is inserted among its
				// siblings in binding order.
				xmlNode =
					CreateNewXmlElementFromProperty(element, propertyChangedEventArgs.PropertyName,
					                                element.Properties[propertyChangedEventArgs.PropertyName].Info,
					                                newValue);
			}
			// A null node here means either the value is null and there is nothing to remove, or
			// the binding has an empty XmlName and the value lives in the element's own text.
			if (xmlNode == null)
			{
				if (!string.IsNullOrEmpty(propertyBinding.XmlName)) return;
				xmlNode = ((XomNode<XmlNode>) element.RootNode).Value;
			}

			//
			// Delete it if it has no value / is null
			//

			if (newValue == null || string.IsNullOrEmpty(newValue.ToString()))
			{
				// Required properties are never removed; they stay in the document with empty
				// text.
				if (propertyBinding.IsRequired)
				{
					xmlNode.InnerText = string.Empty;
					RaiseXmlContentChanged(((XomNode<XmlNode>) element.RootNode).Value.OwnerDocument);
					return;
				}
				// An empty value for an optional text-content binding leaves the element's text
				// unchanged.
				if (string.IsNullOrEmpty(propertyBinding.XmlName)) return;

				// Attributes are removed from the element's attribute collection and elements from
				// their parent. The recorded node is then cleared, so a later non-empty value
				// re-creates it in sequence order.
				if (propertyBinding.IsAttribute) ((XomNode<XmlNode>) element.RootNode).Value.Attributes.Remove(xmlNode as XmlAttribute);
				else xmlNode.ParentNode.RemoveChild(xmlNode);

				((IXomPropertyInfo<XmlNode>) element.Properties[propertyChangedEventArgs.PropertyName]).Node.Value = null;
				RaiseXmlContentChanged(((XomNode<XmlNode>) element.RootNode).Value.OwnerDocument);
				return;
			}

			//
			// Create new xml element if xom element.
			//

			if (newValue is IXomElement)
			{
				// A nested object is rebuilt as a fresh subtree that replaces the old node, and
				// that build wires the new object for write-back.
				var newElementNode = CreateNewXmlElementFromObject(newValue as IXomElement, ((XomNode<XmlNode>) element.RootNode).Value.OwnerDocument, propertyBinding.XmlName);
				xmlNode.ParentNode.ReplaceChild(newElementNode, xmlNode);
				xmlNode = newElementNode;
			}
			else xmlNode.InnerText = ConvertObjectValueToString(newValue);
			((IXomPropertyInfo<XmlNode>) element.Properties[propertyChangedEventArgs.PropertyName]).Node.Value = xmlNode;
			RaiseXmlContentChanged(((XomNode<XmlNode>) element.RootNode).Value.OwnerDocument);
		}

		private void RaiseXmlContentChanged(XmlDocument xmlFile)
		{
			if (OnXmlDocumentContentChanged != null) OnXmlDocumentContentChanged(xmlFile);
		}

		/// <summary>
		/// Needs the list property to already hold a list instance, otherwise nothing is added.
		/// Only direct children of source whose name matches exactly become items: for
		/// &lt;Items&gt;&lt;Item/&gt;&lt;Item/&gt;&lt;Other/&gt;&lt;/Items&gt; and XmlName "Item",
		/// two bound items are added.
		/// </summary>
		private void CreateElementListBinding(XmlNode source, IXomElement parent, MappedPropertyInfo propertyInfo)
		{
			var elementCollection = (IList) propertyInfo.Info.GetValue(parent, null);
			if (elementCollection == null) return;

			foreach (XmlNode xmlNode in source.ChildNodes)
			{
				if (xmlNode.Name != propertyInfo.Binding.XmlName) continue;

				var elementNode = CreateNewXomElement(propertyInfo.Binding.ObjectType) as IXomElement;

				CreateElementBinding(xmlNode, elementNode, propertyInfo.Binding.ObjectType);
				elementCollection.Add(elementNode);
			}
		}

		/// <summary>
		/// Creates an empty node for a property that had none and inserts it into the element's
		/// node at its sequence position; the caller fills in the text. Returns null when the
		/// binding has no XmlName, which makes the caller fall back to the element's own node.
		/// </summary>
		private XmlNode CreateNewXmlElementFromProperty(IXomElement element, string propertyName, PropertyInfo info,
		                                                object objectValue)
		{
			if (element == null) return null;
			if (string.IsNullOrEmpty(propertyName)) return null;

			var document = ((XomNode<XmlNode>) element.RootNode).Value.OwnerDocument;
			var mappedProperty = GetPropertyBinding(element.GetType(), propertyName);
			if (string.IsNullOrEmpty(mappedProperty.XmlName)) return null;

			XmlNode newNode = null;

			if (mappedProperty.IsAttribute)
			{
				newNode = document.CreateAttribute(mappedProperty.XmlName);
				var nextAttribute = GetNextXmlAttribute(((XomNode<XmlNode>)element.RootNode).Value, element.GetType(), mappedProperty);

				if (nextAttribute == null) ((XomNode<XmlNode>)element.RootNode).Value.Attributes.Append(newNode as XmlAttribute);
				else ((XomNode<XmlNode>)element.RootNode).Value.Attributes.InsertBefore(newNode as XmlAttribute, nextAttribute);
			}
			else
			{
				newNode = document.CreateNode(XmlNodeType.Element, mappedProperty.XmlName, null);
				var nextNode = GetNextXmlNode(((XomNode<XmlNode>) element.RootNode).Value, element.GetType(), mappedProperty);

				if (nextNode == null) ((XomNode<XmlNode>)element.RootNode).Value.AppendChild(newNode);
				else ((XomNode<XmlNode>)element.RootNode).Value.InsertBefore(newNode, nextNode);
			}
			

			RaiseXmlContentChanged(((XomNode<XmlNode>) element.RootNode).Value.OwnerDocument);
			return newNode;
		}

		/// <summary>
		/// Builds a detached subtree named xmlName from an object's current values and makes the
		/// object live, registering its property entries, RootNode and handlers the same way
		/// binding does. The caller attaches the returned node to the document.
		/// </summary>
		private XmlNode CreateNewXmlElementFromObject(IXomElement element, XmlDocument document, string xmlName)
		{
			if (element == null) return null;
			if (document == null) return null;
			if (string.IsNullOrEmpty(xmlName)) return null;

			var root = document.CreateNode(XmlNodeType.Element, xmlName, "");
			var properties = GetOrAddTypeProperties(element.GetType());

			foreach (var mappedProperty in properties)
			{
				var propertyValue = mappedProperty.Info.GetValue(element, null);
				string strValue = null;

				if (propertyValue != null) strValue = propertyValue.ToString();


				// Optional properties with null or empty text produce no node but still get an
				// entry with a null node. Required properties are written even when empty.
				if (!mappedProperty.Binding.IsRequired && string.IsNullOrEmpty(strValue))
				{
					element.Properties.Add(mappedProperty.Info.Name,
					                       new XomPropertyInfo<XmlNode>(mappedProperty.Info, new XomNode<XmlNode>(null)));
					continue;
				}

				XmlNode newNode = null;

				if (mappedProperty.Binding.IsAttribute)
				{
					//
					// Create attribute
					//

					newNode = document.CreateAttribute(mappedProperty.Binding.XmlName);
					newNode.Value = ConvertObjectValueToString(propertyValue);
					root.Attributes.Append(newNode as XmlAttribute);
				}
				else if (string.IsNullOrEmpty(mappedProperty.Binding.XmlName))
				{
					//
					// Do not create a new Node at all
					//

					root.InnerText = ConvertObjectValueToString(propertyValue);
					// The property's recorded node is the object's own root.
					newNode = root;
				}
				else if (mappedProperty.Binding.ObjectType == null)
				{
					//
					// Create string node
					//

					newNode = document.CreateNode(XmlNodeType.Element, mappedProperty.Binding.XmlName, null);
					// A required but empty value gives an element with no text.
					if (!string.IsNullOrEmpty(strValue)) newNode.InnerText = ConvertObjectValueToString(propertyValue);
					root.AppendChild(newNode);
				}
				else if (propertyValue is IList)
				{
					//
					// Create a node for each list item
					//

					foreach (var item in (IList) propertyValue)
					{
						// Each list item becomes its own subtree directly under root, and the list
						// property is recorded with a null node.
						root.AppendChild(CreateNewXmlElementFromObject(item as IXomElement, document, mappedProperty.Binding.XmlName));
					}
				}
				else
				{
					//
					// Create object node
					//

					newNode = CreateNewXmlElementFromObject(propertyValue as IXomElement, document, mappedProperty.Binding.XmlName);
					// A null nested object produces no node and no property entry.
					if (newNode == null) continue;
					root.AppendChild(newNode);
				}
				element.Properties.Add(mappedProperty.Info.Name, new XomPropertyInfo<XmlNode>(mappedProperty.Info, new XomNode<XmlNode>(newNode)));
			}
			// As in binding, RootNode is set and the handlers are attached only once every
			// property entry exists.
			element.PropertyChanged += OnXomElementPropertyChanged;
			element.RootNode = new XomNode<XmlNode>(root);
			element.XomCollectionChanged += OnXomCollectionChanged;
			return root;
		}

		/// <summary>
		/// Returns the first existing attribute whose binding position is higher than the new
		/// one's, or null so the new one is appended. With bindings Id, Name and Type at positions
		/// 0, 1 and 2, and Id and Type present, adding Name returns Type, so Name goes between
		/// them. Attributes with no binding are skipped.
		/// </summary>
		private XmlAttribute GetNextXmlAttribute(XmlNode parent, Type objectType, XomBinding binding)
		{
			if (parent.Attributes == null) return null;
			if (parent.Attributes.Count == 0) return null;

			IList<Tuple<int, XmlAttribute>> indexedAttributes = new List<Tuple<int, XmlAttribute>>();
			foreach (XmlAttribute xmlAttribute in parent.Attributes)
			{
				var index = GetXmlMappingIndexByName(objectType, xmlAttribute.Name);
				if(index != -1) indexedAttributes.Add(new Tuple<int, XmlAttribute>(index, xmlAttribute));
			}

			var newElementNameIndex = GetXmlMappingIndexByName(objectType, binding.XmlName);

			foreach (var tuple in indexedAttributes)
			{
				if (tuple.Item1 > newElementNameIndex) return tuple.Item2;
			}
			return null;
		}

		/// <summary>
		/// Applies the same rule as for attributes to child elements, in document order. Children
		/// with no binding, such as comments, are skipped when choosing the insertion point.
		/// </summary>
		private XmlNode GetNextXmlNode(XmlNode parent, Type objectType, XomBinding binding)
		{
			if (parent.ChildNodes.Count == 0) return null;

			IList<Tuple<int, XmlNode>> indexedNodes = new List<Tuple<int, XmlNode>>();
			foreach (XmlNode xmlNode in parent.ChildNodes)
			{
				var index = GetXmlMappingIndexByName(objectType, xmlNode.Name);
				if (index != -1) indexedNodes.Add(new Tuple<int, XmlNode>(index, xmlNode));
			}

			var newElementNameIndex = GetXmlMappingIndexByName(objectType, binding.XmlName);

			foreach (var tuple in indexedNodes)
			{
				if (tuple.Item1 > newElementNameIndex) return tuple.Item2;
			}
			return null;
		}

		/// <summary>
		/// Gives a name's position in the type's sorted binding list. It returns -1 when the type
		/// is not cached yet, the name is empty, or no binding uses the name. Only XmlName is
		/// compared, so an attribute and an element with the same name both get the first position
		/// found.
		/// </summary>
		private int GetXmlMappingIndexByName(Type objectType, string elementName)
		{
			if (objectType == null) return -1;
			if (string.IsNullOrEmpty(elementName)) return -1;
			if (!_typeProperties.ContainsKey(objectType)) return -1;

			for (var i = 0; i < _typeProperties[objectType].Count; i++)
			{
				if (_typeProperties[objectType][i].Binding.XmlName == elementName) return i;
			}
			return -1;
		}
	}
}
