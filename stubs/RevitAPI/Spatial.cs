// Stand-in for Autodesk's Revit API (RevitAPI.dll): areas and pipe insulations (see Document.cs).
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class SpatialElement : Element
    {
        protected SpatialElement(Document document, string name, string number) : base(document, name)
        {
            Number = number;
        }

        /// <summary>
        /// Number is read-only in this stub, unlike Revit, where SpatialElement.Number can also be
        /// set.
        /// </summary>
        public string Number { get; }
    }

    /// <summary>An area of an area plan, bounded by a closed polygon.</summary>
    public class Area : SpatialElement
    {
        public Area(Document document, string name, string number, IList<XYZ> boundary) : base(document, name, number)
        {
            Category = Category.GetCategory(Document, BuiltInCategory.OST_Areas);
            Boundary = boundary.ToList();
        }

        /// <summary>
        /// Revit's Area has no such list of points; it gives its outline through
        /// GetBoundarySegments.
        /// </summary>
        public IList<XYZ> Boundary { get; }
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class PipeInsulationType : ElementType
    {
        public PipeInsulationType(Document document, string name) : base(document, name)
        {
        }
    }

    public abstract class InsulationLiningBase : Element
    {
        private double _thickness;

        protected InsulationLiningBase(Document document, ElementId hostElementId, double thickness) : base(document)
        {
            HostElementId = hostElementId;
            _thickness = thickness;
        }

        public ElementId HostElementId { get; }

        /// <summary>In internal units (feet).</summary>
        public double Thickness
        {
            get => _thickness;
            set => Change(() => _thickness, t => _thickness = t, value);
        }

        public static ICollection<ElementId> GetInsulationIds(Document document, ElementId elementId)
            => new FilteredElementCollector(document).OfClass(typeof(InsulationLiningBase)).Cast<InsulationLiningBase>()
                .Where(i => i.HostElementId == elementId).Select(i => i.Id).ToList();
    }

    public class PipeInsulation : InsulationLiningBase
    {
        private ElementId _typeId;

        private PipeInsulation(Document document, ElementId hostElementId, ElementId typeId, double thickness) : base(document, hostElementId, thickness)
        {
            _typeId = typeId;
            Category = Category.GetCategory(Document, BuiltInCategory.OST_PipeInsulations);
        }

        public override ElementId GetTypeId() => _typeId;

        public override ElementId ChangeTypeId(ElementId typeId)
        {
            if (!(Document.GetElement(typeId) is PipeInsulationType))
            {
                throw new Exceptions.InvalidOperationException("The type is not a pipe insulation type.");
            }

            Change(() => _typeId, t => _typeId = t, typeId);
            return Id;
        }

        public static PipeInsulation Create(Document document, ElementId pipeOrContentElementId, ElementId pipeInsulationTypeId, double thickness)
        {
            if (!document.IsModifiable)
            {
                throw new Exceptions.ModificationOutsideTransactionException();
            }

            if (!(document.GetElement(pipeInsulationTypeId) is PipeInsulationType) || document.GetElement(pipeOrContentElementId) == null || thickness <= 0)
            {
                throw new System.ArgumentException("The host, the type or the thickness is not valid.");
            }

            var insulation = new PipeInsulation(document, pipeOrContentElementId, pipeInsulationTypeId, thickness);
            document.RecordChange(() => document.Remove(insulation));
            return insulation;
        }
    }
}
