// Stand-in for Autodesk's Revit API (RevitAPI.dll): extensible storage (see Document.cs). Values
// are stored as copies, as in the host, so a changed dictionary must be set back to be kept.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel
    {
        Public,
        Vendor,
        Application,
    }

    public class Field
    {
        internal Field(string fieldName, Type keyType, Type valueType)
        {
            FieldName = fieldName;
            KeyType = keyType;
            ValueType = valueType;
        }

        public string FieldName { get; }
        public Type KeyType { get; }
        public Type ValueType { get; }
    }

    public class Schema
    {
        private static readonly Dictionary<Guid, Schema> Schemas = new Dictionary<Guid, Schema>();
        private readonly Dictionary<string, Field> _fields;

        internal Schema(Guid guid, string name, Dictionary<string, Field> fields)
        {
            GUID = guid;
            SchemaName = name;
            _fields = fields;
        }

        public Guid GUID { get; }
        public string SchemaName { get; }

        public static Schema Lookup(Guid guid) => Schemas.TryGetValue(guid, out var s) ? s : null;

        public Field GetField(string fieldName) => _fields.TryGetValue(fieldName, out var f) ? f : null;

        internal static Schema Register(Schema schema)
        {
            if (Schemas.ContainsKey(schema.GUID))
            {
                throw new Exceptions.InvalidOperationException("A schema with this GUID already exists.");
            }

            Schemas.Add(schema.GUID, schema);
            return schema;
        }
    }

    public class SchemaBuilder
    {
        private readonly Guid _guid;
        private readonly Dictionary<string, Field> _fields = new Dictionary<string, Field>();
        private string _name;

        public SchemaBuilder(Guid guid) => _guid = guid;

        public SchemaBuilder SetSchemaName(string name)
        {
            _name = name;
            return this;
        }

        /// <summary>
        /// Both access-level setters ignore their argument, so no read or write is ever refused by
        /// level, unlike Revit, which enforces vendor and application access.
        /// </summary>
        public SchemaBuilder SetReadAccessLevel(AccessLevel level) => this;

        public SchemaBuilder SetWriteAccessLevel(AccessLevel level) => this;

        public Field AddMapField(string fieldName, Type keyType, Type valueType) => Add(new Field(fieldName, keyType, valueType));

        private Field Add(Field field)
        {
            _fields.Add(field.FieldName, field);
            return field;
        }

        public Schema Finish() => Schema.Register(new Schema(_guid, _name, _fields));
    }

    public class Entity
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>An invalid entity, as returned for an element without one.</summary>
        public Entity()
        {
        }

        public Entity(Schema schema) => Schema = schema;

        public Schema Schema { get; }

        public bool IsValid() => Schema != null;

        public T Get<T>(Field field)
        {
            if (_values.TryGetValue(field.FieldName, out var value))
            {
                return (T)CopyOf(value, field);
            }

            return field.KeyType != null ? (T)CopyOf(Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType)), field) : default;
        }

        /// <summary>
        /// Nothing checks that the field belongs to this entity's schema or that the value matches
        /// the field's types, whereas Revit throws on a field of another schema.
        /// </summary>
        public void Set<T>(Field field, T value) => _values[field.FieldName] = CopyOf(value, field);

        internal Entity Copy()
        {
            var copy = new Entity(Schema);
            foreach (var kv in _values)
            {
                copy._values[kv.Key] = kv.Value is IDictionary ? CopyOf(kv.Value, Schema.GetField(kv.Key)) : kv.Value;
            }

            return copy;
        }

        private static object CopyOf(object value, Field field)
        {
            if (field.KeyType == null || value == null)
            {
                return value;
            }

            var dictionaryType = typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType);
            return Activator.CreateInstance(dictionaryType, value);
        }
    }

    public class DataStorage : Element
    {
        private DataStorage(Document document) : base(document)
        {
        }

        public static DataStorage Create(Document document)
        {
            if (!document.IsModifiable)
            {
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException();
            }

            var storage = new DataStorage(document);
            document.RecordChange(() => document.Remove(storage));
            return storage;
        }
    }
}
