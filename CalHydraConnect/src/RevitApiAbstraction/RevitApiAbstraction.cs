/*
 * Static helpers over the Revit API: registering and showing dockable panes keyed by a GUID
 * string, listing a family's symbols, and converting element ids to and from long values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CalHydraConnect.Views;

namespace CalHydraConnect.RevitApiAbstraction
{
    public static class RevitApiAbstraction
    {
        public static void CreateView(UIControlledApplication app, FrameworkElement element, string viewId, string viewTitle, DockPosition dockPosition, DockablePaneId tabBehind = null)
        {
            var panel = new DockingHelper(element, dockPosition, tabBehind);
            
            // The pane id is parsed from viewId, so ShowView must be given the same string; a
            // string that is not a valid GUID throws.
            var paneId = new DockablePaneId(new System.Guid(viewId));
            app.RegisterDockablePane(paneId, viewTitle, panel);
        }

        public static void ShowView(UIApplication app, string viewId)
        {
            var paneId = new DockablePaneId(new System.Guid(viewId));
            app.GetDockablePane(paneId).Show();
        }
        
        public static IEnumerable<FamilySymbol> GetFamilySymbols(this Family family)
        {
            var familySymbolIds = family.GetFamilySymbolIds();
            // Ids are resolved in the family's own document, and OfType drops any result that is
            // null or not a FamilySymbol.
            return familySymbolIds.Select(f => family.Document.GetElement(f))
                .OfType<FamilySymbol>();
        }

        public static ElementId CreateElementId(long id)
        {
            return new ElementId(id);
        }

        public static long GetValue(this ElementId elementId)
        {
            return DimensioningService.RevitApiAbstraction.RevitApiAbstraction.GetValue(elementId);
        }
    }
}
