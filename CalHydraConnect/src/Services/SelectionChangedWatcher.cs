using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using CalHydraConnect.RevitApiAbstraction;

namespace CalHydraConnect.Services
{
    /// <summary>
    /// Checks if the users changes selected object,
    ///
    /// it also detects if it selects a different object with the same id. This is useful if the user is undoing
    /// and redoing actions in Revit.
    /// </summary>
    internal class SelectionChangedWatcher : IDisposable
    {
        /// <summary>
        /// Raises SelectionChanged when the set of selected elements differs from the last one seen
        /// during Idling.
        /// </summary>
        private readonly UIControlledApplication _application;
        private List<Element> _selectedElements;
        private List<long> _lastSelIds;
        private bool _disposed;

        public static SelectionChangedWatcher Instance { get; private set; }

        /// <summary>
        /// Must be called to start the watcher
        /// </summary>
        /// <param name="application"></param>
        public static void Init(UIControlledApplication application)
        {
            Instance = new SelectionChangedWatcher(application);
        }
        
        public event EventHandler SelectionChanged;
        public IEnumerable<Element> SelectedElements => _selectedElements ?? Enumerable.Empty<Element>();
        
        private SelectionChangedWatcher(UIControlledApplication application)
        {
            _application = application;
            application.Idling += OnIdling;
            application.ControlledApplication.DocumentOpened +=
                OnDocumentOpened;
        }

        private void OnDocumentOpened(object sender, Autodesk.Revit.DB.Events.DocumentOpenedEventArgs e)
        {
            // After opening a document the old selection is dropped, so the next Idling pass with
            // a selection always counts as a change.
            _selectedElements = null;
            RaiseSelectionChanged();
        }

        public void Dispose()
        {
            // Repeated calls unhook the handlers only once.
            if (_disposed) return;
            _disposed = true;
            _application.ControlledApplication.DocumentOpened -= OnDocumentOpened;
            _application.Idling -= OnIdling;
        }

        private bool _isRecursiveCall = false;
        private void OnIdling(object sender, IdlingEventArgs e)
        {
            // Guards against OnIdling running again while the SelectionChanged handlers are still
            // running.
            if (_isRecursiveCall)
            {
                return;
            }
            try
            {
                _isRecursiveCall = true;
                var uiapp = sender as UIApplication;
                if (uiapp == null) return;
                var doc = uiapp.ActiveUIDocument;
                var sel = doc?.Selection?.GetElementIds();
                if (sel == null) return;
                // Elements are fetched again on every pass, so an undo or redo that yields a
                // different element with the same id is still picked up.
                var selected = sel.Select(id => doc.Document.GetElement(id)).ToArray();
                if (selected.Length == 0)
                {
                    // An empty selection only counts as a change if the previous one had elements.
                    if (_selectedElements != null && 0 < _selectedElements.Count)
                    {
                        HandleSelectionChange(selected);
                    }
                }
                else if (_selectedElements == null)
                {
                    HandleSelectionChange(selected);
                }
                else if (_selectedElements.Count != selected.Length)
                {
                    HandleSelectionChange(selected);
                }
                else if (SelectionHasChanged(selected))
                {
                    HandleSelectionChange(selected);
                }
            }
            catch (Exception) { throw; }
            finally
            {
                _isRecursiveCall = false;
            }
        }

        /// <summary>
        /// Compares ids by position, so the same elements in a different order count as a change;
        /// the caller ensures the lengths match. A kept element that is no longer valid, as after
        /// an undo or redo, counts as a change too.
        /// </summary>
        private bool SelectionHasChanged(IEnumerable<Element> selected)
        {
            int i = 0;
            foreach(Element element in selected)
            {
                if (_lastSelIds[i] != element.Id.GetValue() || !_selectedElements[i].IsValidObject)
                {
                    return true;
                }
                i++;
            }
            return false;
        }

        private void HandleSelectionChange(IEnumerable<Element> selected)
        {
            // Both lists are rebuilt together so that _lastSelIds lines up index for index with
            // _selectedElements.
            _selectedElements = new List<Element>();
            _lastSelIds = new List<long>();
            foreach (var element in selected)
            {
                _selectedElements.Add(element);
                _lastSelIds.Add(element.Id.GetValue());
            }
            RaiseSelectionChanged();
        }

        public void RaiseSelectionChanged()
        {
            try
            {
                SelectionChanged?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception) { throw; }
        }
    }
}
