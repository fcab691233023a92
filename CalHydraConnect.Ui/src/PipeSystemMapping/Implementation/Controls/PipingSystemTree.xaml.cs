/*
 * Shows piping systems grouped into one folder per type name and lets the user drag them in and
 * out. Setting ItemsSource rebuilds the folders from scratch. A preview mouse-down records the
 * start point; moving past the system drag threshold starts a Telerik drag that carries the
 * current selection. Drag-over marks the target folder and the drop position. A drop here removes
 * the dragged systems from the selected trade's layers and then refreshes the available list. The
 * view model is read from DataContext, so the control must sit under a PipeSystemMappingViewModel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.DragDrop;
using Telerik.Windows.DragDrop.Behaviors;
using CalHydraConnect.Ui.DragDrop;
using CalHydraConnect.Ui.PipeSystemMapping.Implementation.Controls.ViewModels;
using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;

namespace CalHydraConnect.Ui.PipeSystemMapping.Implementation.Controls
{
    /// <summary>
    /// Interaction logic for PipingSystemTree.xaml
    /// </summary>
    public partial class PipingSystemTree
    {
        public PipingSystemTree()
        {
            InitializeComponent();
            SubscribeToDragDropEvents();
        }
        
        public IEnumerable<PipingSystemStoreItem> ItemsSource
        {
            get => (IEnumerable<PipingSystemStoreItem>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        private static void ItemsSourceChanged(DependencyObject? d, DependencyPropertyChangedEventArgs e)
        {
            // Only a new value that is an enumerable of store items rebuilds the tree; any other
            // value, null included, leaves the current folders in place.
            if (d is PipingSystemTree tree && e.NewValue is IEnumerable<PipingSystemStoreItem> pipingSystems)
            {
                // The fresh collection drops every folder of the previous source before the items
                // are grouped again.
                tree.PipingSystemTreeView.ItemsSource = new ObservableCollection<TreeFolder>();

                foreach (PipingSystemStoreItem pipingSystem in pipingSystems)
                {
                    tree.AddPipingSystemStoreItem(pipingSystem);
                }
            }
        }
        
        public static DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable<PipingSystemStoreItem>), typeof(PipingSystemTree),
                new FrameworkPropertyMetadata(ItemsSourceChanged));

        private void AddPipingSystemStoreItem(PipingSystemStoreItem item)
        {
            // Returns without adding anything when the tree's source is not a list.
            if (PipingSystemTreeView.ItemsSource is not IList treeSource) return;
                
            // Folders are matched by exact, case-sensitive type name, so "Supply" and "supply" get
            // separate folders. SingleOrDefault relies on one folder per name, which holds because
            // a folder is created only when none is found.
            TreeFolder? treeFolder = treeSource.OfType<TreeFolder>()
                .SingleOrDefault(i => i.Name == item.PipingSystemTypeName);

            if (treeFolder is null)
            {
                treeFolder = new TreeFolder { Name = item.PipingSystemTypeName };
                treeSource.Add(treeFolder);
            }
            
            treeFolder.Items.Add(item);
        }

        private Point _startPoint;

        private void MappingTreeView_OnMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            // Both points come from GetPosition(null), so they share one coordinate space and the
            // difference is how far the pointer moved since the press.
            var diff = _startPoint - mousePos;

            // A drag begins only with the left button held and a move beyond the system minimum on
            // either axis, so plain clicks still select.
            if (e.LeftButton == MouseButtonState.Pressed &&
                (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                 Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                IDragPayload data = DragDropPayloadManager.GeneratePayload(null);
                IEnumerable<PipingSystemStoreItem> selected =
                    PipingSystemTreeView.SelectedItems
                        .OfType<PipingSystemStoreItem>();

                // The drag starts only if the selection holds at least one store item; a selection
                // of folders alone starts nothing.
                if (selected.Any())
                {
                    DropIndicationDetails dropDetails = new DropIndicationDetails
                        { CurrentDraggedItem = PipingSystemTreeView.SelectedItems };

                    // The whole selection list is sent, folders included; the drop handler filters
                    // it down to store items again.
                    data.SetData("PipingSystemStoreItem", PipingSystemTreeView.SelectedItems);
                    data.SetData("DropDetails", dropDetails);

                    DragDropManager.DoDragDrop(
                        PipingSystemTreeView,
                        data,
                        DragDropEffects.Move,
                        DragDropKeyStates.None);
                }
            }
        }

        private void MappingTreeView_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);
        }

        private IList? _destinationItems;

        private void OnPipingSystemTreeViewDragOver(object sender, DragEventArgs e)
        {
            // The item is found by walking up from the element that was hit, so hovering over text
            // or an icon inside a row still finds the row.
            RadTreeViewItem? treeViewItem = (e.OriginalSource as FrameworkElement)?.ParentOfType<RadTreeViewItem>();

            object? currentDraggedItem = DragDropPayloadManager.GetDataFromObject(e.Data, "PipingSystemStoreItem");
            DropIndicationDetails? dropDetails = DragDropPayloadManager.GetDataFromObject(e.Data, "DropDetails") as DropIndicationDetails;

            if (treeViewItem == null) // drag over the blank area
            {
                // Over the blank area the drop goes after the last item.
                PipingSystemTreeView.Items.MoveCurrentToLast();
                if (dropDetails != null) dropDetails.CurrentDraggedOverItem = PipingSystemTreeView.Items.CurrentItem;

                e.Effects = DragDropEffects.Move;
                e.Handled = true;

                return;
            }

            // The position is taken before moving to the parent, so it describes the spot inside
            // the row that is actually under the pointer.
            DropPosition dropPosition = GetPosition(treeViewItem, e.GetPosition(treeViewItem));

            // Folders are at level zero with systems beneath them, so a system row is replaced by
            // its folder and the target is always a folder row.
            if (treeViewItem.Level > 0)
            {
                treeViewItem = treeViewItem.ParentItem;
            }


            // With neither payload entry that this control writes, the event is left unhandled.
            if (currentDraggedItem == null && dropDetails == null)
            {
                return;
            }

            // A row without its own ItemsSource gets an empty collection, so the cast to IList
            // below succeeds.
            if (treeViewItem.ItemsSource == null)
            {
                treeViewItem.ItemsSource = new ObservableCollection<PipingSystemStoreItem>();
            }

            _destinationItems = ((IList)treeViewItem.ItemsSource);

            int dropIndex = _destinationItems.IndexOf(treeViewItem.Item);
            if (_destinationItems == null)
            {
                e.Effects = DragDropEffects.None;
            }
            else
            {
                e.Effects = DragDropEffects.Move;
                if (dropDetails != null) dropDetails.DropIndex = dropIndex;
            }

            if (dropDetails != null)
            {
                dropDetails.CurrentDraggedOverItem = treeViewItem.Item;
                dropDetails.CurrentDropPosition = dropPosition;
            }

            e.Effects = DragDropEffects.Move;
            e.Handled = true;
        }

        private void OnPipingSystemTreeViewDrop(object sender, DragEventArgs e)
        {
            object currentPipingSystem = DragDropPayloadManager.GetDataFromObject(e.Data, "PipingSystemStoreItem");
            if (currentPipingSystem is null) return;
            // A drop whose effect was set to None is ignored.
            if (e.Effects == DragDropEffects.None) return;

            PipeSystemMappingViewModel? viewModel = (PipeSystemMappingViewModel?)DataContext;
            // The payload is the SelectedItems list written when the drag began, so the cast to
            // IList holds for drags started here.
            IList draggedItems = (IList)currentPipingSystem;
            PipingSystemStoreItem[] toMove = draggedItems.OfType<PipingSystemStoreItem>().ToArray();
            foreach (PipingSystemStoreItem pssi in toMove)
            {
                // Only the layers of the selected trade are searched; a system assigned under
                // another trade stays where it is.
                foreach (DendritMediumToRevitMediaMapping layer in viewModel.AvailableDendritLayers)
                {
                    // Contains and Remove match by reference, so the instances that the view model
                    // holds are what get removed.
                    if (layer.PipingSystems.Contains(pssi)) layer.PipingSystems.Remove(pssi);
                }
            }

            string currentSearchPattern = viewModel.SearchPattern;
            // The setter ignores an unchanged value, so switching to "*" and back raises the
            // available-list notification twice while keeping the same filter.
            viewModel.SearchPattern = "*";
            viewModel.SearchPattern = currentSearchPattern;
        }

        /// <summary>
        /// Splits an assumed 24-unit row into three bands, measured from the row's top: Y 3 gives
        /// Before, Y 12 gives Inside and Y 20 gives After, with the borders at 6 and 18.
        /// </summary>
        private DropPosition GetPosition(RadTreeViewItem item, Point point)
        {
            const double itemHeight = 24;

            if (point.Y < itemHeight / 4)
            {
                return DropPosition.Before;
            }

            if (point.Y > itemHeight * 3 / 4)
            {
                return DropPosition.After;
            }

            return DropPosition.Inside;
        }

        /// <summary>
        /// The handlers are attached right after InitializeComponent, because the tree view field
        /// is set only from then on.
        /// </summary>
        private void SubscribeToDragDropEvents()
        {
            DragDropManager.AddDragOverHandler(PipingSystemTreeView, OnPipingSystemTreeViewDragOver);
            DragDropManager.AddDropHandler(PipingSystemTreeView, OnPipingSystemTreeViewDrop);
        }
    }

    public class TreeFolder
    {
        /// <summary>
        /// Name starts unset; AddPipingSystemStoreItem assigns it as soon as it creates the folder.
        /// </summary>
        public string Name { get; set; } = null!;

        /// <summary>
        /// The observable collection lets a bound tree show items that are added after the folder
        /// is already in the source.
        /// </summary>
        public IList<PipingSystemStoreItem> Items { get; } = new ObservableCollection<PipingSystemStoreItem>();
    }
}
