// Stand-in for Autodesk's Revit API (RevitAPI.dll): elements, types and families (see Document.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1L);

        public ElementId(long id) => Value = id;

        public ElementId(BuiltInParameter parameterId) => Value = (long)parameterId;

        public ElementId(BuiltInCategory categoryId) => Value = (long)categoryId;

        public long Value { get; }

        public bool Equals(ElementId other) => other is not null && other.Value == Value;

        public override bool Equals(object obj) => Equals(obj as ElementId);

        public override int GetHashCode() => Value.GetHashCode();

        public int CompareTo(ElementId other) => Value.CompareTo(other.Value);

        public override string ToString() => Value.ToString();

        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class Element
    {
        private readonly Dictionary<Guid, Entity> _entities = new Dictionary<Guid, Entity>();
        private string _name;

        /// <summary>Host side: creates the element in the document.</summary>
        public Element(Document document, string name = null)
        {
            Document = document;
            _name = name;
            Id = document.Add(this);
            UniqueId = Guid.NewGuid().ToString();
        }

        public Document Document { get; }
        public ElementId Id { get; }
        public string UniqueId { get; }
        public bool IsValidObject => Document.GetElement(Id) == this;
        public virtual string Name { get => _name; set => _name = value; }
        /// <summary>
        /// Category and Location have setters here so a document can be built up; in Revit both are
        /// read-only on Element.
        /// </summary>
        public virtual Category Category { get; set; }
        public Location Location { get; set; }
        public ParameterSet Parameters { get; } = new ParameterSet();

        public Parameter get_Parameter(BuiltInParameter parameterId)
            => Parameters.FirstOrDefault(p => (p.Definition as InternalDefinition)?.BuiltInParameter == parameterId);

        public Parameter get_Parameter(Definition definition) => Parameters.FirstOrDefault(p => p.Definition == definition);

        public Parameter LookupParameter(string name) => Parameters.FirstOrDefault(p => p.Definition.Name == name);

        /// <summary>Host side: gives the element a parameter.</summary>
        public Parameter AddParameter(Parameter parameter)
        {
            parameter.Element = this;
            Parameters.Insert(parameter);
            return parameter;
        }

        public virtual ElementId GetTypeId() => ElementId.InvalidElementId;

        public virtual ICollection<ElementId> GetValidTypes() => new List<ElementId>();

        public virtual ElementId ChangeTypeId(ElementId typeId)
        {
            throw new Exceptions.InvalidOperationException("This element has no type to change.");
        }

        public Entity GetEntity(Schema schema)
            => _entities.TryGetValue(schema.GUID, out var entity) ? entity.Copy() : new Entity();

        public void SetEntity(Entity entity)
        {
            var guid = entity.Schema.GUID;
            var old = _entities.TryGetValue(guid, out var e) ? e : null;
            Document.RecordChange(() =>
            {
                if (old == null) _entities.Remove(guid); else _entities[guid] = old;
            });
            _entities[guid] = entity.Copy();
        }

        /// <summary>Changes a value under the open transaction so that RollBack restores it.</summary>
        internal void Change<T>(Func<T> get, Action<T> set, T value)
        {
            var old = get();
            Document.RecordChange(() => set(old));
            set(value);
        }
    }

    public class ElementType : Element
    {
        public ElementType(Document document, string name) : base(document, name)
        {
        }

        /// <summary>
        /// Every type that is not a family symbol reports an empty family name here, unlike Revit,
        /// where a system type such as a pipe type reports the name of its system family.
        /// </summary>
        public virtual string FamilyName => string.Empty;
    }

    public class Family : Element
    {
        public Family(Document document, string name, Category category) : base(document, name)
        {
            Category = category;
        }

        public ISet<ElementId> GetFamilySymbolIds()
            => new HashSet<ElementId>(new FilteredElementCollector(Document).OfClass(typeof(FamilySymbol))
                .Cast<FamilySymbol>().Where(s => s.Family == this).Select(s => s.Id));
    }

    public class FamilySymbol : ElementType
    {
        public FamilySymbol(Family family, string name) : base(family.Document, name)
        {
            Family = family;
        }

        public Family Family { get; }
        public override string FamilyName => Family.Name;
        public override Category Category { get => Family.Category; set => Family.Category = value; }
    }

    public class FamilyInstance : Element
    {
        private FamilySymbol _symbol;

        /// <summary>Host side: places a type at a point; a non-null model makes it an MEP part.</summary>
        public FamilyInstance(FamilySymbol symbol, XYZ point, MEPModel mepModel = null) : base(symbol.Document)
        {
            _symbol = symbol;
            Location = new LocationPoint(point);
            Transform = Transform.CreateTranslation(point);
            MEPModel = mepModel;
            if (mepModel != null)
            {
                mepModel.ConnectorManager.Owner = this;
            }
        }

        public FamilySymbol Symbol => _symbol;
        public override string Name { get => _symbol.Name; set => _symbol.Name = value; }
        public override Category Category { get => _symbol.Category; set => _symbol.Category = value; }
        public MEPModel MEPModel { get; }
        internal Transform Transform { get; set; }

        public Transform GetTransform() => Transform;

        public override ElementId GetTypeId() => _symbol.Id;

        /// <summary>Types the instance may switch to: all family types of its category.</summary>
        public override ICollection<ElementId> GetValidTypes()
            => new FilteredElementCollector(Document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .Where(s => s.Category == Category).Select(s => s.Id).ToList();

        public override ElementId ChangeTypeId(ElementId typeId)
        {
            if (!(Document.GetElement(typeId) is FamilySymbol symbol) || !GetValidTypes().Contains(typeId))
            {
                throw new Exceptions.InvalidOperationException("The type is not valid for this element.");
            }

            Change(() => _symbol, s => _symbol = s, symbol);
            return Id;
        }
    }

    public enum BuiltInCategory : long
    {
        INVALID = -1,
        OST_Areas = -2003200,
        OST_PipeCurves = -2008044,
        OST_FlexPipeCurves = -2008050,
        OST_PipeFitting = -2008049,
        OST_PipeAccessory = -2008055,
        OST_PipeInsulations = -2008122,
        OST_PlumbingFixtures = -2001160,
        OST_MechanicalEquipment = -2001140,
        OST_PipeTags = -2008047,
    }

    public class Category
    {
        private static readonly Dictionary<BuiltInCategory, Category> Categories = new Dictionary<BuiltInCategory, Category>
        {
            [BuiltInCategory.OST_Areas] = new Category("Flächen", BuiltInCategory.OST_Areas),
            [BuiltInCategory.OST_PipeCurves] = new Category("Rohre", BuiltInCategory.OST_PipeCurves),
            [BuiltInCategory.OST_FlexPipeCurves] = new Category("Flexible Rohre", BuiltInCategory.OST_FlexPipeCurves),
            [BuiltInCategory.OST_PipeFitting] = new Category("Rohrformteile", BuiltInCategory.OST_PipeFitting),
            [BuiltInCategory.OST_PipeAccessory] = new Category("Rohrzubehör", BuiltInCategory.OST_PipeAccessory),
            [BuiltInCategory.OST_PipeInsulations] = new Category("Rohrdämmungen", BuiltInCategory.OST_PipeInsulations),
            [BuiltInCategory.OST_PlumbingFixtures] = new Category("Sanitärinstallationen", BuiltInCategory.OST_PlumbingFixtures),
            [BuiltInCategory.OST_MechanicalEquipment] = new Category("HLS-Bauteile", BuiltInCategory.OST_MechanicalEquipment),
            [BuiltInCategory.OST_PipeTags] = new Category("Rohrbeschriftungen", BuiltInCategory.OST_PipeTags),
        };

        private Category(string name, BuiltInCategory builtInCategory)
        {
            Name = name;
            BuiltInCategory = builtInCategory;
            Id = new ElementId(builtInCategory);
        }

        /// <summary>
        /// The document argument is ignored, and only the nine categories in the table are known,
        /// so any other built-in category throws a KeyNotFoundException from the dictionary, unlike
        /// Revit, which looks the category up in the given document.
        /// </summary>
        public static Category GetCategory(Document document, BuiltInCategory categoryId) => Categories[categoryId];

        public string Name { get; }
        public BuiltInCategory BuiltInCategory { get; }
        public ElementId Id { get; }
    }

    public class ElementSet : IEnumerable
    {
        private readonly List<Element> _elements = new List<Element>();

        public int Size => _elements.Count;
        public bool IsEmpty => _elements.Count == 0;

        public bool Insert(Element element)
        {
            if (_elements.Contains(element)) return false;
            _elements.Add(element);
            return true;
        }

        public bool Contains(Element element) => _elements.Contains(element);

        public IEnumerator GetEnumerator() => _elements.GetEnumerator();
    }

    public abstract class Location
    {
    }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point) => Point = point;

        public XYZ Point { get; internal set; }
    }

    public class LocationCurve : Location
    {
        public LocationCurve(Curve curve) => Curve = curve;

        public Curve Curve { get; internal set; }
    }
}
