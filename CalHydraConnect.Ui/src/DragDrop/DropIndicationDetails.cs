/*
 * Holds the live drag-and-drop state: the dragged item, the item under the pointer, the drop
 * position and a drop index. The three properties with backing fields raise PropertyChanged only
 * when the new value differs, so bindings refresh once per real change.
 */
using Telerik.Windows.Controls;

namespace CalHydraConnect.Ui.DragDrop
{
    using Telerik.Windows.Controls;

    public class DropIndicationDetails : ViewModelBase
    {
        private object _currentDraggedItem;
        private DropPosition _currentDropPosition;
        private object _currentDraggedOverItem;

        public object CurrentDraggedOverItem
        {
            get => _currentDraggedOverItem;
            set
            {
                // On object this is reference equality, so a distinct but equal instance still
                // counts as a change and raises the event.
                if (_currentDraggedOverItem == value) return;
                _currentDraggedOverItem = value;
                OnPropertyChanged(nameof(CurrentDraggedOverItem));
            }
        }

        /// <summary>
        /// Unlike the other three properties, DropIndex raises no change notification, so bindings
        /// do not see updates to it.
        /// </summary>
        public int DropIndex { get; set; }

        public DropPosition CurrentDropPosition
        {
            get => _currentDropPosition;
            set
            {
                if (_currentDropPosition == value) return;
                _currentDropPosition = value;
                OnPropertyChanged(nameof(CurrentDropPosition));
            }
        }

        public object CurrentDraggedItem
        {
            get => _currentDraggedItem;
            set
            {
                if (_currentDraggedItem == value) return;
                _currentDraggedItem = value;
                OnPropertyChanged(nameof(CurrentDraggedItem));
            }
        }
    }
}
