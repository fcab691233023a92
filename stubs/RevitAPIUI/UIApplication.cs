// Stand-in for Autodesk's Revit UI API (RevitAPIUI.dll): the running host and its open document
// (see TaskDialog.cs). The host sets the active document; selection and zoom are kept as state.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class UIApplication
    {
        public UIDocument ActiveUIDocument { get; set; }
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
            Selection = new Selection.Selection();
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; }

        /// <summary>The elements the view was last zoomed to.</summary>
        public ICollection<ElementId> ShownElementIds { get; private set; } = new List<ElementId>();

        public void ShowElements(ICollection<ElementId> elementIds) => ShownElementIds = elementIds.ToList();
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private List<ElementId> _ids = new List<ElementId>();

        public ICollection<ElementId> GetElementIds() => _ids.ToList();

        public void SetElementIds(ICollection<ElementId> elementIds) => _ids = elementIds.Where(id => id != ElementId.InvalidElementId).ToList();
    }
}
