// Stand-in for Autodesk's Revit API (RevitAPI.dll): pipes, fittings, connectors, systems and
// routing preferences (see Document.cs).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    public enum Domain
    {
        DomainUndefined,
        DomainHvac,
        DomainElectrical,
        DomainPiping,
        DomainCableTrayConduit,
    }

    public enum ConnectorType
    {
        End,
        Logical,
        Surface,
    }

    public enum FlowDirectionType
    {
        Bidirectional,
        In,
        Out,
    }

    public enum PartType
    {
        Undefined,
        Normal,
        Elbow,
        Tee,
        Cross,
        Transition,
        Cap,
        MultiPort,
    }

    public class ConnectorSet : IEnumerable
    {
        private readonly List<Connector> _connectors = new List<Connector>();

        public int Size => _connectors.Count;
        public bool IsEmpty => _connectors.Count == 0;

        public void Insert(Connector connector)
        {
            if (!_connectors.Contains(connector)) _connectors.Add(connector);
        }

        public void Erase(Connector connector) => _connectors.Remove(connector);

        public bool Contains(Connector connector) => _connectors.Contains(connector);

        public IEnumerator GetEnumerator() => _connectors.ToList().GetEnumerator();
    }

    public class ConnectorManager
    {
        public Element Owner { get; internal set; }
        public ConnectorSet Connectors { get; } = new ConnectorSet();

        /// <summary>Host side: adds a connector of the owner.</summary>
        public Connector AddConnector(int id, XYZ origin, FlowDirectionType direction = FlowDirectionType.Bidirectional,
            MEPSystem system = null, PipeSystemType pipeSystemType = PipeSystemType.UndefinedSystemType, Domain domain = Domain.DomainPiping)
        {
            var connector = new Connector(this, id, origin, direction, system, pipeSystemType, domain);
            Connectors.Insert(connector);
            return connector;
        }

    }

    public class Connector
    {
        private readonly ConnectorManager _manager;
        private readonly FlowDirectionType _direction;
        private readonly PipeSystemType _pipeSystemType;
        private readonly ConnectorSet _refs = new ConnectorSet();

        internal Connector(ConnectorManager manager, int id, XYZ origin, FlowDirectionType direction, MEPSystem system, PipeSystemType pipeSystemType, Domain domain)
        {
            _manager = manager;
            Id = id;
            Origin = origin;
            _direction = direction;
            MEPSystem = system;
            _pipeSystemType = pipeSystemType;
            Domain = domain;
        }

        public int Id { get; }
        public Element Owner => _manager.Owner;
        public ConnectorManager ConnectorManager => _manager;
        public XYZ Origin { get; internal set; }
        public Domain Domain { get; }
        public ConnectorType ConnectorType { get; set; } = ConnectorType.End;
        public string Description { get; set; } = string.Empty;
        public double Radius { get; set; }
        public MEPSystem MEPSystem { get; set; }
        public FlowDirectionType Direction => _direction;

        /// <summary>The flow direction set in the family; only family connectors have one.</summary>
        public FlowDirectionType AssignedFlowDirection
            => Owner is FamilyInstance
                ? _direction
                : throw new Exceptions.InvalidOperationException("The connector is not a family connector.");

        public PipeSystemType PipeSystemType
            => _pipeSystemType == PipeSystemType.UndefinedSystemType && MEPSystem is PipingSystem ps ? ps.SystemType : _pipeSystemType;

        public bool IsConnected => !_refs.IsEmpty;
        /// <summary>
        /// Holds only connectors joined through Link or Join, so no logical connector of a system
        /// shows up here, unlike Revit, where AllRefs of a system member also lists a connector
        /// owned by the system.
        /// </summary>
        public ConnectorSet AllRefs => _refs;

        public bool IsConnectedTo(Connector other) => _refs.Contains(other);

        public void ConnectTo(Connector other)
        {
            if (other == this || IsConnectedTo(other))
            {
                throw new Exceptions.InvalidOperationException("The connectors are already connected.");
            }

            Owner.Document.RecordChange(() => Unlink(other));
            Link(other);
        }

        public void DisconnectFrom(Connector other)
        {
            if (!IsConnectedTo(other))
            {
                throw new Exceptions.InvalidOperationException("The connectors are not connected.");
            }

            Owner.Document.RecordChange(() => Link(other));
            Unlink(other);
        }

        /// <summary>Host side: joins two connectors while the document is filled.</summary>
        public void Join(Connector other) => Link(other);

        private void Link(Connector other)
        {
            _refs.Insert(other);
            other._refs.Insert(this);
        }

        private void Unlink(Connector other)
        {
            _refs.Erase(other);
            other._refs.Erase(this);
        }

        public MEPConnectorInfo Info { get; set; }

        public MEPConnectorInfo GetMEPConnectorInfo() => Info ?? (Info = Owner is FamilyInstance ? new MEPFamilyConnectorInfo() : new MEPConnectorInfo());
    }

    public class MEPConnectorInfo
    {
    }

    /// <summary>Tells which family parameter drives a connector value such as its diameter.</summary>
    public class MEPFamilyConnectorInfo : MEPConnectorInfo
    {
        private readonly Dictionary<ElementId, ElementId> _associations = new Dictionary<ElementId, ElementId>();

        /// <summary>Host side: the family parameter (a ParameterElement id) that drives a connector parameter.</summary>
        public void Associate(BuiltInParameter connectorParameter, ElementId familyParameterId)
            => _associations[new ElementId(connectorParameter)] = familyParameterId;

        public ElementId GetAssociateFamilyParameterId(ElementId connectorParameterId)
            => _associations.TryGetValue(connectorParameterId, out var id) ? id : ElementId.InvalidElementId;
    }

    public class MEPModel
    {
        public ConnectorManager ConnectorManager { get; } = new ConnectorManager();
    }

    public class MechanicalFitting : MEPModel
    {
        public MechanicalFitting(PartType partType) => PartType = partType;

        public PartType PartType { get; }
    }

    public abstract class MEPSystem : Element
    {
        protected MEPSystem(Document document, string name) : base(document, name)
        {
        }
    }

    /// <summary>A pipe, flex pipe or duct: a curve element with end connectors.</summary>
    public abstract class MEPCurve : Element
    {
        public static readonly InternalDefinition DiameterDefinition = new InternalDefinition("Durchmesser", BuiltInParameter.RBS_PIPE_DIAMETER_PARAM);

        protected MEPCurve(Document document, MEPSystem system, XYZ start, XYZ end, double diameter) : base(document)
        {
            ConnectorManager.Owner = this;
            Location = new LocationCurve(Line.CreateBound(start, end));
            ConnectorManager.AddConnector(0, start, FlowDirectionType.Bidirectional, system);
            ConnectorManager.AddConnector(1, end, FlowDirectionType.Bidirectional, system);
            AddParameter(new Parameter(DiameterDefinition, StorageType.Double, diameter, UnitTypeId.Millimeters) { Accepts = v => (double)v > 0 });
        }

        public ConnectorManager ConnectorManager { get; } = new ConnectorManager();

        public MEPSystem MEPSystem => ConnectorManager.Connectors.Cast<Connector>().Select(c => c.MEPSystem).FirstOrDefault(s => s != null);

        public double Diameter => get_Parameter(BuiltInParameter.RBS_PIPE_DIAMETER_PARAM).AsDouble();
    }

    public enum RoutingPreferenceRuleGroupType
    {
        Undefined,
        Elbows,
        Junctions,
        Transitions,
    }

    public class RoutingPreferenceManager
    {
        private readonly Dictionary<RoutingPreferenceRuleGroupType, List<RoutingPreferenceRule>> _rules = new Dictionary<RoutingPreferenceRuleGroupType, List<RoutingPreferenceRule>>();

        public int GetNumberOfRules(RoutingPreferenceRuleGroupType groupType) => _rules.TryGetValue(groupType, out var r) ? r.Count : 0;

        public RoutingPreferenceRule GetRule(RoutingPreferenceRuleGroupType groupType, int index) => _rules[groupType][index];

        public void AddRule(RoutingPreferenceRuleGroupType groupType, RoutingPreferenceRule rule)
        {
            if (!_rules.TryGetValue(groupType, out var rules))
            {
                _rules[groupType] = rules = new List<RoutingPreferenceRule>();
            }

            rules.Add(rule);
        }
    }

    public class RoutingPreferenceRule
    {
        private readonly List<RoutingCriterionBase> _criteria = new List<RoutingCriterionBase>();

        public RoutingPreferenceRule(ElementId mepPartId, string description)
        {
            MEPPartId = mepPartId;
            Description = description;
        }

        public ElementId MEPPartId { get; }
        public string Description { get; }

        public void AddCriterion(RoutingCriterionBase criterion) => _criteria.Add(criterion);

        public RoutingCriterionBase GetCriterion(int index) => index < _criteria.Count ? _criteria[index] : null;
    }

    public abstract class RoutingCriterionBase
    {
    }

    /// <summary>Sizes in internal units (feet).</summary>
    public class PrimarySizeCriterion : RoutingCriterionBase
    {
        public PrimarySizeCriterion(double minimumSize, double maximumSize)
        {
            MinimumSize = minimumSize;
            MaximumSize = maximumSize;
        }

        public double MinimumSize { get; }
        public double MaximumSize { get; }

        public static PrimarySizeCriterion All() => new PrimarySizeCriterion(-1e31, 1e31);
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public enum PipeSystemType
    {
        UndefinedSystemType,
        SupplyHydronic,
        ReturnHydronic,
        DomesticHotWater,
        DomesticColdWater,
        Sanitary,
        Vent,
        Storm,
    }

    public class PipingSystem : MEPSystem
    {
        public PipingSystem(Document document, string name, PipeSystemType systemType) : base(document, name)
        {
            SystemType = systemType;
        }

        public PipeSystemType SystemType { get; }

        /// <summary>All elements with a connector in this system.</summary>
        public ElementSet PipingNetwork
        {
            get
            {
                var set = new ElementSet();
                foreach (var element in new FilteredElementCollector(Document))
                {
                    var manager = (element as MEPCurve)?.ConnectorManager ?? (element as FamilyInstance)?.MEPModel?.ConnectorManager;
                    if (manager != null && manager.Connectors.Cast<Connector>().Any(c => c.MEPSystem == this))
                    {
                        set.Insert(element);
                    }
                }

                return set;
            }
        }
    }

    public class PipeType : ElementType
    {
        public PipeType(Document document, string name) : base(document, name)
        {
        }

        public RoutingPreferenceManager RoutingPreferenceManager { get; } = new RoutingPreferenceManager();
    }

    public class Pipe : MEPCurve
    {
        public static readonly InternalDefinition TypeDefinition = new InternalDefinition("Familie und Typ", BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM);

        /// <summary>Host side: draws a pipe of a type in a system between two points.</summary>
        public Pipe(PipeType pipeType, MEPSystem system, XYZ start, XYZ end, double diameter)
            : base(pipeType.Document, system, start, end, diameter)
        {
            Category = Category.GetCategory(Document, BuiltInCategory.OST_PipeCurves);
            AddParameter(new Parameter(TypeDefinition, StorageType.ElementId, pipeType.Id) { Accepts = v => Document.GetElement((ElementId)v) is PipeType });
        }

        public PipeType PipeType => (PipeType)Document.GetElement(GetTypeId());
        public override string Name { get => PipeType.Name; set { } }

        public override ElementId GetTypeId() => get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).AsElementId();
    }

    public class FlexPipe : MEPCurve
    {
        /// <summary>Host side: draws a flex pipe through points; its first connector sits at the last point, its second at the first point.</summary>
        public FlexPipe(Document document, MEPSystem system, IList<XYZ> points, double diameter)
            : base(document, system, points.Last(), points.First(), diameter)
        {
            Category = Category.GetCategory(Document, BuiltInCategory.OST_FlexPipeCurves);
            Points = points.ToList();
        }

        public IList<XYZ> Points { get; }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class MechanicalSystem : MEPSystem
    {
        public MechanicalSystem(Document document, string name) : base(document, name)
        {
        }
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public class ElectricalSystem : MEPSystem
    {
        public ElectricalSystem(Document document, string name) : base(document, name)
        {
        }
    }
}
