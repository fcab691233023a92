// Stand-in for Autodesk's Revit UI API (RevitAPIUI.dll): the running host and its open document
// (see TaskDialog.cs). The host sets the active document; selection and zoom are kept as state.
// A drag drops at once, and only once per press of the left mouse button: Revit's drag is modal,
// so the later mouse moves of the same press never reach the add-in there.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public class UIApplication
    {
        private readonly UIControlledApplication _controlledApplication;
        private bool _dropped;

        public UIApplication()
        {
        }

        /// <summary>Host side: the running application whose add-ins registered their panes at start-up.</summary>
        public UIApplication(UIControlledApplication controlledApplication) => _controlledApplication = controlledApplication;

        public UIDocument ActiveUIDocument { get; set; }

        public DockablePane GetDockablePane(DockablePaneId id) => _controlledApplication.DockablePanes[id];

        /// <summary>
        /// The host lets the user drop the data into the active view, where the handler takes it.
        /// Further calls are ignored until the left mouse button is released (or pressed again,
        /// when it was released outside the host's windows).
        /// </summary>
        public void DoDragDrop(object data, IDropHandler handler)
        {
            if (_dropped)
                return;

            _dropped = true;
            void OnInput(object sender, ProcessInputEventArgs e)
            {
                if (e.StagingItem.Input is MouseButtonEventArgs { ChangedButton: MouseButton.Left })
                {
                    _dropped = false;
                    InputManager.Current.PostProcessInput -= OnInput;
                }
            }

            InputManager.Current.PostProcessInput += OnInput;
            handler.Execute(ActiveUIDocument, data);
        }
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

        /// <summary>The user places one instance of the type; the host puts it at the origin of the view.</summary>
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol) => new FamilyInstance(familySymbol, XYZ.Zero);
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
