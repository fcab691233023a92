/*
 * Supplies Revit with the WPF element and initial placement of a dockable pane when that pane is
 * registered. A tabbed pane can be placed behind another pane, a bottom-docked pane gets a minimum
 * height of 150, and other positions keep Revit's defaults.
 */
using System.Windows;
using Autodesk.Revit.UI;
using CalHydraConnect.Commands;

namespace CalHydraConnect.Views
{
    public class DockingHelper : IDockablePaneProvider
    {
        private readonly FrameworkElement _element;
        private readonly DockPosition _dockPosition;
        private readonly DockablePaneId _tabBehind;

        public DockingHelper(FrameworkElement element, DockPosition dockPosition, DockablePaneId tabBehind)
        {
            _element = element;
            _dockPosition = dockPosition;
            _tabBehind = tabBehind;
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = _element;
            DockablePaneState state = new DockablePaneState()
            {
                DockPosition = _dockPosition
            };
            if (_dockPosition == DockPosition.Tabbed)
            {
                // With no tabBehind pane given, TabBehind is left unset and Revit picks the
                // neighbouring tab itself.
                if (_tabBehind != null)
                {
                    state.TabBehind = _tabBehind;
                }
            }
            else if (_dockPosition == DockPosition.Bottom)
            {
                state.MinimumHeight = 150;
            }
            data.InitialState = state;
        }
    }
}
