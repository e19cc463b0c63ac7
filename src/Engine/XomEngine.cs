/*
 * Shared base for the mapping engines. It caches each type's XomBinding-marked properties in
 * sequence order, creates mapped objects by reflection, and converts between XML text and property
 * values using the invariant culture.
 */
#define TRACE

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Xom.Attributes;
using Xom.Elements;

namespace Xom.Engine
{
	public abstract class XomEngine
	{
		/// <summary>
		/// Maps a type to its sorted mapped properties. It is filled lazily by
		/// GetOrAddTypeProperties and read directly by subclasses.
		/// </summary>
		protected readonly ConcurrentDictionary<Type, IList<MappedPropertyInfo>> _typeProperties;

		protected XomEngine()
		{
			_typeProperties = new ConcurrentDictionary<Type, IList<MappedPropertyInfo>>();
		}

		protected object CreateNewXomElement(Type objectType)
		{
			var element = Activator.CreateInstance(objectType);
			var newElement = element as IXomElement;
			// The instance is created before the check. A type without a public parameterless
			// constructor fails inside Activator, and a type that is not an IXomElement throws
			// InternalBufferOverflowException.
			if (newElement == null) throw new InternalBufferOverflowException();

			return newElement;
		}

		/// <summary>
		/// Strings pass through, with null staying null. Enums are parsed by name, and an unknown
		/// name gives null. Other types give null for empty text. A FormatException or
		/// OverflowException logs a warning and yields the default for non-nullable value types, so
		/// "abc" gives 0 for int but null for int?.
		/// </summary>
		protected object ConvertXmlValueToObject(string value, Type targetType)
		{
			var unboxType = Nullable.GetUnderlyingType(targetType) ?? targetType;
			object output = null;

			try
			{
				if (targetType == typeof (string))
					output = value == null ? null : Convert.ChangeType(value, unboxType, CultureInfo.InvariantCulture);
				else if (unboxType.BaseType == typeof (Enum))
				{
					try
					{
						output = Enum.Parse(unboxType, value);
					}
					catch (ArgumentException)
					{
						return null;
					}
				}
				else
				{
					output = string.IsNullOrEmpty(value) ? null : Convert.ChangeType(value, unboxType, CultureInfo.InvariantCulture);
				}
			}
			catch (Exception ex)
			{
				if (ex is FormatException || ex is OverflowException)
				{
					Trace.TraceWarning("Can't convert xml value \"" + value + "\" to " + targetType + "!");
					if (unboxType == targetType) output = Activator.CreateInstance(targetType);
				}
				else
				{
					throw;
				}
			}
			return output;
		}

		protected string ConvertObjectValueToString(object value)
		{
			if (value == null) return null;
			var unboxType = Nullable.GetUnderlyingType(value.GetType()) ?? value.GetType();
			var output = (string) Convert.ChangeType(value, typeof (string), CultureInfo.InvariantCulture);
			// Convert gives "True" for true; lowercasing it yields the XML boolean spelling
			// "true".
			if (unboxType == typeof (bool) && !string.IsNullOrEmpty(output)) output = output.ToLower();
			return output;
		}

		/// <summary>
		/// Keeps only properties with exactly one XomBinding, inherited ones included, and orders
		/// them by SequenceIndex then XmlName: indexes 1 "b", 0 "z" and 1 "a" give z, a, b. If two
		/// threads build the same type at once, TryAdd keeps one list and the other caller uses its
		/// own equal copy.
		/// </summary>
		protected IList<MappedPropertyInfo> GetOrAddTypeProperties(Type objectType)
		{
			if (_typeProperties.ContainsKey(objectType)) return _typeProperties[objectType];

			IList<MappedPropertyInfo> mappedPropertyInfos = new List<MappedPropertyInfo>();
			var properties = objectType.GetProperties();
			foreach (var propertyInfo in properties)
			{
				var customAttributes = propertyInfo.GetCustomAttributes(typeof (XomBinding), true);
				if (customAttributes.Count() != 1) continue;

				var xomBinding = customAttributes[0] as XomBinding;
				if (xomBinding == null) continue;

				mappedPropertyInfos.Add(new MappedPropertyInfo
				                        {
				                        	Binding = xomBinding,
				                        	Info = propertyInfo
				                        });
			}

			var orderedMappedProperties = mappedPropertyInfos.OrderBy(m => m.Binding.SequenceIndex)
				.ThenBy(n => n.Binding.XmlName);

			mappedPropertyInfos = orderedMappedProperties.ToList();

			_typeProperties.TryAdd(objectType, mappedPropertyInfos);
			return mappedPropertyInfos;
		}

		/// <summary>
		/// Matches on the property's own name and returns null for a property without a binding.
		/// </summary>
		protected XomBinding GetPropertyBinding(Type objectType, string propertyName)
		{
			var propertyBindings = GetOrAddTypeProperties(objectType);
			foreach (var mappedPropertyInfo in propertyBindings)
			{
				if (mappedPropertyInfo.Info.Name == propertyName) return mappedPropertyInfo.Binding;
			}

			return null;
		}
	}
}
