// Stand-in for Autodesk's Revit API (RevitAPI.dll): parameters and their definitions (see Document.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public enum StorageType
    {
        None,
        Integer,
        Double,
        String,
        ElementId,
    }

    public enum BuiltInParameter : long
    {
        INVALID = -1,
        ELEM_FAMILY_AND_TYPE_PARAM = -1002052,
        RBS_PIPE_DIAMETER_PARAM = -1140228,
        CONNECTOR_DIAMETER = -1140236,
        CONNECTOR_RADIUS = -1140237,
    }

    public abstract class Definition
    {
        protected Definition(string name) => Name = name;

        public string Name { get; }
    }

    /// <summary>A definition that belongs to the document or is built in.</summary>
    public class InternalDefinition : Definition
    {
        public InternalDefinition(string name, BuiltInParameter builtInParameter = BuiltInParameter.INVALID) : base(name)
        {
            BuiltInParameter = builtInParameter;
        }

        public BuiltInParameter BuiltInParameter { get; }
    }

    /// <summary>Host side: a parameter holds its value; typed setters refuse values of another storage type.</summary>
    public class Parameter
    {
        private object _value;
        private readonly ForgeTypeId _unitTypeId;

        public Parameter(Definition definition, StorageType storageType, object value = null, ForgeTypeId unitTypeId = null, bool isReadOnly = false)
        {
            Definition = definition;
            StorageType = storageType;
            _value = value;
            _unitTypeId = unitTypeId;
            IsReadOnly = isReadOnly;
        }

        public Element Element { get; internal set; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; }
        public bool HasValue => _value != null;

        /// <summary>Host side: decides whether a value may be set; refused values leave the parameter unchanged.</summary>
        public Func<object, bool> Accepts { get; set; }

        public double AsDouble() => _value is double d ? d : 0d;

        public int AsInteger() => _value is int i ? i : 0;

        public string AsString() => StorageType == StorageType.String ? _value as string : null;

        public ElementId AsElementId() => _value as ElementId ?? ElementId.InvalidElementId;

        /// <summary>The value as the user sees it: doubles in the parameter's unit with its symbol.</summary>
        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.Double when HasValue:
                    // A double is shown here in the parameter's own unit, with at most three
                    // decimals in the current culture and the unit symbol after it; Revit instead
                    // formats the value by the document's unit settings.
                    return _unitTypeId == null
                        ? AsDouble().ToString(CultureInfo.CurrentCulture)
                        : UnitUtils.ConvertFromInternalUnits(AsDouble(), _unitTypeId).ToString("0.###", CultureInfo.CurrentCulture) + " " + _unitTypeId.Symbol;
                case StorageType.Integer when HasValue:
                    return AsInteger().ToString(CultureInfo.CurrentCulture);
                case StorageType.String:
                    return AsString();
                case StorageType.ElementId:
                    return Element?.Document.GetElement(AsElementId())?.Name;
                default:
                    return null;
            }
        }

        public ForgeTypeId GetUnitTypeId()
        {
            if (StorageType != StorageType.Double)
            {
                throw new Exceptions.InvalidOperationException("The parameter has no unit.");
            }

            return _unitTypeId;
        }

        public bool Set(double value) => SetValue(StorageType.Double, value);

        public bool Set(int value) => SetValue(StorageType.Integer, value);

        public bool Set(string value) => SetValue(StorageType.String, value);

        public bool Set(ElementId value) => SetValue(StorageType.ElementId, value);

        private bool SetValue(StorageType storageType, object value)
        {
            if (IsReadOnly || storageType != StorageType || (Accepts != null && !Accepts(value)))
            {
                return false;
            }

            if (Element == null)
            {
                _value = value;
            }
            else
            {
                Element.Change(() => _value, v => _value = v, value);
            }

            return true;
        }
    }

    public class ParameterSet : IEnumerable<Parameter>
    {
        private readonly List<Parameter> _parameters = new List<Parameter>();

        public int Size => _parameters.Count;

        public bool Insert(Parameter parameter)
        {
            if (_parameters.Contains(parameter)) return false;
            _parameters.Add(parameter);
            return true;
        }

        public IEnumerator<Parameter> GetEnumerator() => _parameters.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>An element standing for a project or family parameter.</summary>
    public class ParameterElement : Element
    {
        private readonly Definition _definition;

        public ParameterElement(Document document, Definition definition) : base(document, definition.Name)
        {
            _definition = definition;
        }

        public Definition GetDefinition() => _definition;
    }

    public abstract class Binding
    {
    }

    public abstract class ElementBinding : Binding
    {
    }

    /// <summary>
    /// The binding classes carry no categories in this stub, unlike Revit, where an ElementBinding
    /// holds the categories it is bound to in its Categories set.
    /// </summary>
    public class InstanceBinding : ElementBinding
    {
    }

    /// <summary>The project parameters of a document and the categories they are bound to.</summary>
    public class BindingMap
    {
        private readonly Dictionary<Definition, Binding> _bindings = new Dictionary<Definition, Binding>();

        public Binding this[Definition definition] => definition != null && _bindings.TryGetValue(definition, out var b) ? b : null;

        public bool Insert(Definition definition, Binding binding)
        {
            if (_bindings.ContainsKey(definition)) return false;
            _bindings.Add(definition, binding);
            return true;
        }
    }
}
