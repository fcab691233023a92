// Stand-in for the company library (Dendrit.Common.XmlSerialization): XML serialisation of
// immutable contracts. An object becomes an element named after its type with one child element
// per readable public property; reading calls the constructor whose parameters match the
// properties by name and sets the remaining writable properties. Null values are left out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace Dendrit.Common.XmlSerialization
{
    public class ObjectSerializer
    {
        private readonly Type[] _knownTypes;

        public ObjectSerializer(params Type[] knownTypes)
        {
            _knownTypes = knownTypes ?? Array.Empty<Type>();
        }

        public XmlDocument SerializeObjectToXmlDocument(object value)
        {
            var document = new XmlDocument();
            document.AppendChild(document.CreateXmlDeclaration("1.0", "utf-8", null));
            document.AppendChild(Write(document, XmlConvert.EncodeLocalName(value.GetType().Name), value));
            return document;
        }

        public T DeserializeXmlDocumentObject<T>(XmlDocument document)
        {
            var root = document.DocumentElement ?? throw new InvalidOperationException("The XML document is empty.");
            var type = XmlConvert.DecodeName(root.LocalName) == typeof(T).Name
                ? typeof(T)
                : ResolveType(root.LocalName, typeof(T));
            if (XmlConvert.DecodeName(root.LocalName) != type.Name)
            {
                throw new InvalidOperationException($"The element '{root.LocalName}' does not hold a {typeof(T).Name}.");
            }

            return (T)Read(root, type);
        }

        private XmlElement Write(XmlDocument document, string name, object value)
        {
            var element = document.CreateElement(name);
            var type = value.GetType();
            if (IsSimple(type))
            {
                element.InnerText = ToText(value);
            }
            else if (value is IEnumerable items)
            {
                foreach (var item in items.Cast<object>().Where(i => i != null))
                {
                    element.AppendChild(Write(document, XmlConvert.EncodeLocalName(item.GetType().Name), item));
                }
            }
            else
            {
                foreach (var property in ReadableProperties(type))
                {
                    var propertyValue = property.GetValue(value);
                    if (propertyValue != null)
                    {
                        element.AppendChild(Write(document, XmlConvert.EncodeLocalName(property.Name), propertyValue));
                    }
                }
            }

            return element;
        }

        private object Read(XmlElement element, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (IsSimple(underlying))
            {
                return FromText(element.InnerText, underlying);
            }

            var itemType = underlying.IsArray ? underlying.GetElementType() : GetListItemType(underlying);
            if (itemType != null)
            {
                var items = element.ChildNodes.OfType<XmlElement>().Select(e => Read(e, ResolveType(e.LocalName, itemType))).ToList();
                var array = Array.CreateInstance(itemType, items.Count);
                for (var i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }

                return underlying.IsArray ? array : Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType), array);
            }

            var properties = ReadableProperties(underlying).ToList();
            var values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var child in element.ChildNodes.OfType<XmlElement>())
            {
                var property = properties.FirstOrDefault(p => p.Name == XmlConvert.DecodeName(child.LocalName));
                if (property != null)
                {
                    values[property.Name] = Read(child, property.PropertyType);
                }
            }

            var constructor = underlying.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => properties.Any(pr => string.Equals(pr.Name, p.Name, StringComparison.OrdinalIgnoreCase))))
                ?? throw new InvalidOperationException($"The type {underlying.Name} has no constructor that matches its properties.");

            var parameters = constructor.GetParameters();
            var arguments = parameters.Select(p => values.TryGetValue(p.Name, out var v) ? v : DefaultOf(p.ParameterType)).ToArray();
            var result = constructor.Invoke(arguments);

            foreach (var property in properties.Where(p => p.CanWrite && p.SetMethod.IsPublic))
            {
                if (!parameters.Any(p => string.Equals(p.Name, property.Name, StringComparison.OrdinalIgnoreCase)) && values.TryGetValue(property.Name, out var v))
                {
                    property.SetValue(result, v);
                }
            }

            return result;
        }

        /// <summary>A known type named by the element, if it fits the expected type.</summary>
        private Type ResolveType(string elementName, Type expected)
        {
            var name = XmlConvert.DecodeName(elementName);
            return _knownTypes.FirstOrDefault(t => t.Name == name && expected.IsAssignableFrom(t)) ?? expected;
        }

        private static IEnumerable<PropertyInfo> ReadableProperties(Type type)
            => type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0);

        private static Type GetListItemType(Type type)
            => type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(IList<>)
                || type.GetGenericTypeDefinition() == typeof(IEnumerable<>) || type.GetGenericTypeDefinition() == typeof(IReadOnlyList<>))
                ? type.GetGenericArguments()[0]
                : null;

        private static bool IsSimple(Type type)
            => type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime) || type == typeof(Guid);

        private static object DefaultOf(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;

        private static string ToText(object value)
        {
            switch (value)
            {
                case bool b:
                    return XmlConvert.ToString(b);
                case DateTime d:
                    return XmlConvert.ToString(d, XmlDateTimeSerializationMode.RoundtripKind);
                case IFormattable f when !(value is Enum):
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return value.ToString();
            }
        }

        private static object FromText(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(bool)) return XmlConvert.ToBoolean(text);
            if (type == typeof(Guid)) return Guid.Parse(text);
            if (type == typeof(DateTime)) return XmlConvert.ToDateTime(text, XmlDateTimeSerializationMode.RoundtripKind);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
