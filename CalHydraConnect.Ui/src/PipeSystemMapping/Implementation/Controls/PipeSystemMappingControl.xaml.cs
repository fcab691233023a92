/*
 * Lets the user drag piping systems within a Telerik tree and drop them into the list under a
 * hovered tree item. A left-button press records a start point. Moving past the system drag
 * distance sends the selected items out as a payload with a DropIndicationDetails object.
 * Drag-over picks the target list, stores it in _destinationItems and writes the index and
 * position into the details. Drop reads both back, moves the systems, detaches them from other
 * media and reruns the search.
 */
namespace CalHydraConnect.Ui.PipeSystemMapping.Implementation.Controls {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using CalHydraConnect.Ui.DragDrop;
    using CalHydraConnect.Ui.PipeSystemMapping.Implementation.Controls.ViewModels;
    using Telerik.Windows.Controls;
    using Telerik.Windows.DragDrop;
    using Telerik.Windows.DragDrop.Behaviors;

    public partial class PipeSystemMappingControl : UserControl {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(PipeSystemMappingViewModel), typeof(PipeSystemMappingControl),
            new PropertyMetadata(null, OnViewModelChanged));

        public static readonly DependencyProperty DendritMediaProperty = DependencyProperty.Register("DendritMedia", typeof(ObservableCollection<DendritMediumToRevitMediaMapping>),
            typeof(PipeSystemMappingControl),
            new PropertyMetadata(null));
        
        /// <summary>
        /// Target list chosen by the most recent drag-over and read by the drop handler; it keeps
        /// its value after a drag ends.
        /// </summary>
        private IList _destinationItems;
        /// <summary>
        /// Pointer position at the last left-button press, relative to the window root because both
        /// reads pass null.
        /// </summary>
        private Point _startPoint;
        
        public PipeSystemMappingControl() {
            InitializeComponent();
            SubscribeToDragDropEvents();
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            var control = (PipeSystemMappingControl) d;
            // Makes the new view model the DataContext so the XAML bindings resolve against it;
            // assigning null clears the DataContext.
            control.DataContext = control.ViewModel;
        }
        
        public PipeSystemMappingViewModel ViewModel {
            get => (PipeSystemMappingViewModel) GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public ObservableCollection<DendritMediumToRevitMediaMapping> DendritMedia {
            get => (ObservableCollection<DendritMediumToRevitMediaMapping>) GetValue(DendritMediaProperty);
            set => SetValue(DendritMediaProperty, value);
        }

        private void SubscribeToDragDropEvents() {
            DragDropManager.AddDragOverHandler(MappingTree, OnMappingTreeViewDragOver);
            DragDropManager.AddDropHandler(MappingTree, OnMappingTreeViewDrop);
        }

        /// <summary>
        /// Detaches the two handlers the constructor attached through DragDropManager; nothing in
        /// this class calls it.
        /// </summary>
        public void Dispose() {
            DragDropManager.RemoveDragOverHandler(MappingTree, OnMappingTreeViewDragOver);
            DragDropManager.RemoveDropHandler(MappingTree, OnMappingTreeViewDrop);
        }

        private void OnMappingTreeViewDragOver(object sender, Telerik.Windows.DragDrop.DragEventArgs e) {
            var item = (e.OriginalSource as FrameworkElement).ParentOfType<RadTreeViewItem>();
            var payload = DragDropPayloadManager.GetDataFromObject(e.Data, "PipingSystemStoreItem") as IList;
            // Refuses the drop when the pointer is over no tree item or over one of the items
            // being dragged, so a selection can't be dropped onto itself.
            if (item == null || (payload != null && payload.Contains(item.Item))) {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
            } else {
                // The drop position comes from the hovered row before the target climbs one level,
                // so dropping on a child row lands in its parent's list.
                var position = GetPosition(item, e.GetPosition(item));
                if (item.Level > 0) {
                    item = item.ParentItem;
                }
                var draggedItems = DragDropPayloadManager.GetDataFromObject(e.Data, "PipingSystemStoreItem");
                var indicationDetails = DragDropPayloadManager.GetDataFromObject(e.Data, "DropDetails") as DropIndicationDetails;
                // When the payload has neither key, Effects and Handled are left untouched.
                if (draggedItems == null && indicationDetails == null) {
                    return;
                }

                // A parent with no children gets an empty list, so the drop has somewhere to
                // insert.
                if (item.ItemsSource == null) {
                    item.ItemsSource = new ObservableCollection<PipingSystemStoreItem>();    
                }

                _destinationItems = (IList) item.ItemsSource;
                // Looks for the parent's own data item in its child list; when it is absent
                // IndexOf gives -1, which the drop clamps to 0.
                var destinationIndex = _destinationItems.IndexOf(item.Item);

                if (_destinationItems == null) {
                    e.Effects = DragDropEffects.None;
                } else {
                    e.Effects = DragDropEffects.Move;
                    if(indicationDetails!=null)indicationDetails.DropIndex = destinationIndex;
                }

                if (indicationDetails != null) {
                    indicationDetails.CurrentDraggedOverItem = item.Item;
                    indicationDetails.CurrentDropPosition = position;
                }
                e.Effects = DragDropEffects.Move;
                e.Handled = true;
            }
        }
        
        private void OnMappingTreeViewDrop(object sender, Telerik.Windows.DragDrop.DragEventArgs e) {
            var draggedItems = DragDropPayloadManager.GetDataFromObject(e.Data, "PipingSystemStoreItem");
            if (draggedItems == null) return;
            

            if (e.Effects != DragDropEffects.None) {
                var indicationDetails = DragDropPayloadManager.GetDataFromObject(e.Data, "DropDetails") as DropIndicationDetails;

                if (_destinationItems != null) {
                    // Clamps the stored index into 0..Count: with 3 items, 7 becomes 3 and -1
                    // becomes 0.
                    var newIndex = indicationDetails.DropIndex >= _destinationItems.Count ? _destinationItems.Count : indicationDetails.DropIndex < 0 ? 0 : indicationDetails.DropIndex;
                    var draggedItemsAsList = draggedItems as IList;
                    // Copied to an array because the payload is the live SelectedItems collection,
                    // which may change while items move; folders and media in it are skipped.
                    var draggedPipingSystems = draggedItemsAsList.OfType<PipingSystemStoreItem>().ToArray();
                    foreach (var pipingSystem in draggedPipingSystems) {
                        // Every system goes in at the same index, so dragging A then B leaves B
                        // before A.
                        _destinationItems.Insert(newIndex, pipingSystem);
                        // Takes the item off whichever medium held it before, so a system belongs
                        // to one medium at a time. The store keeps every system; a system is
                        // available while no medium holds it.
                        foreach (var layer in ViewModel.AvailableDendritLayers) {
                            if (layer.PipingSystems.Contains(pipingSystem)) {
                                layer.PipingSystems.Remove(pipingSystem);
                                // When the destination is itself a layer's list, Remove can take
                                // out the copy just inserted; this check puts it back at newIndex.
                                if (!_destinationItems.Contains(pipingSystem)) {
                                    _destinationItems.Insert(newIndex, pipingSystem);
                                }
                            }
                        }
                    }

                    var search = ViewModel.SearchPattern;
                    // Setting a different value and then the old one forces the search filter to
                    // rerun over the changed media.
                    ViewModel.SearchPattern = "*";
                    ViewModel.SearchPattern = search;
                }
            }
        }

        private DropPosition GetPosition(RadTreeViewItem item, Point point) {
            var rowHeight = 24;

            // With 24-pixel rows, a point in the top 6 pixels means Before, one below 18 means
            // After, and the band between means Inside.
            if (point.Y < rowHeight / 4d)
            {
                return DropPosition.Before;
            }
            else if (point.Y > (rowHeight * 3) / 4d)
            {
                return DropPosition.After;
            }

            return DropPosition.Inside;
        }

        private void MappingTree_OnMouseMove(object sender, MouseEventArgs e) {
            var mousePos = e.GetPosition(null);
            var diff = _startPoint - mousePos;

            // A drag starts only when the left button is down and the pointer has moved past the
            // system's minimum drag distance on either axis since the last press.
            if (e.LeftButton == MouseButtonState.Pressed && (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)) {
                var payload = DragDropPayloadManager.GeneratePayload(null);

                var selectedPipingSystems = MappingTree.SelectedItems.OfType<PipingSystemStoreItem>();
                // Nothing is dragged unless the selection holds at least one piping system; the
                // payload still carries the whole selection.
                if (selectedPipingSystems.Any()) {
                    var indicationDetails = new DropIndicationDetails {
                        CurrentDraggedItem = MappingTree.SelectedItems
                    };

                    // These two keys are the ones the drag-over and drop handlers read back.
                    payload.SetData("PipingSystemStoreItem", MappingTree.SelectedItems);
                    payload.SetData("DropDetails", indicationDetails);
                    DragDropManager.DoDragDrop(MappingTree, payload, DragDropEffects.Move, DragDropKeyStates.None);
                }
            }
        }

        private void MappingTree_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            _startPoint = e.GetPosition(null);
        }
    }
}
