// Stand-in for Telerik UI for WPF (Telerik.Windows.DragDrop and the list-box drag-and-drop
// behaviour), written on WPF's own drag and drop: handlers are wrapped per element, a payload is a
// WPF DataObject holding objects by format name, and a list box with a ListBoxDragDropBehavior moves
// the dragged item from the source list's ItemsSource into its own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.DragDrop.Behaviors;

namespace Telerik.Windows.DragDrop
{
    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public class DragEventArgs : EventArgs
    {
        private readonly System.Windows.DragEventArgs _args;

        public DragEventArgs(System.Windows.DragEventArgs args)
        {
            _args = args;
            Effects = args.Effects;
        }

        public object OriginalSource => _args.OriginalSource;
        public IDataObject Data => _args.Data;
        public DragDropEffects Effects { get; set; }
        public bool Handled { get; set; }

        public Point GetPosition(IInputElement relativeTo) => _args.GetPosition(relativeTo);
    }

    public static class DragDropManager
    {
        private static readonly ConditionalWeakTable<UIElement, Dictionary<DragEventHandler, System.Windows.DragEventHandler>> Wrappers = new();

        public static void AddDragOverHandler(UIElement element, DragEventHandler handler)
        {
            element.AllowDrop = true;
            element.DragOver += Wrap(element, handler);
        }

        public static void AddDropHandler(UIElement element, DragEventHandler handler)
        {
            element.AllowDrop = true;
            element.Drop += Wrap(element, handler);
        }

        public static void RemoveDragOverHandler(UIElement element, DragEventHandler handler) => element.DragOver -= Unwrap(element, handler);

        public static void RemoveDropHandler(UIElement element, DragEventHandler handler) => element.Drop -= Unwrap(element, handler);

        /// <summary>
        /// The initialKeyState argument is dropped here and never reaches WPF's DoDragDrop;
        /// Telerik's DragDropManager takes the key state into account when it starts the drag.
        /// </summary>
        public static void DoDragDrop(DependencyObject source, object data, DragDropEffects allowedEffects, DragDropKeyStates initialKeyState)
            => System.Windows.DragDrop.DoDragDrop(source, data is DragDropPayloadManager.DragPayload payload ? payload.DataObject : data, allowedEffects);

        private static System.Windows.DragEventHandler Wrap(UIElement element, DragEventHandler handler)
        {
            System.Windows.DragEventHandler wrapper = (sender, e) =>
            {
                var args = new DragEventArgs(e);
                handler(sender, args);
                e.Effects = args.Effects;
                e.Handled |= args.Handled;
            };
            Wrappers.GetOrCreateValue(element)[handler] = wrapper;
            return wrapper;
        }

        private static System.Windows.DragEventHandler Unwrap(UIElement element, DragEventHandler handler)
            => Wrappers.TryGetValue(element, out var wrappers) && wrappers.Remove(handler, out var wrapper) ? wrapper : null;
    }

    public interface IDragPayload
    {
        void SetData(string format, object data);
    }

    public static class DragDropPayloadManager
    {
        /// <summary>
        /// The dataConverter argument is ignored, so the payload holds only the formats set on it;
        /// in Telerik a data converter can supply the data in further formats.
        /// </summary>
        public static IDragPayload GeneratePayload(object dataConverter) => new DragPayload();

        /// <summary>The object stored under the format, or null.</summary>
        public static object GetDataFromObject(object data, string format)
            => data is IDataObject dataObject && dataObject.GetDataPresent(format) ? dataObject.GetData(format) : null;

        internal class DragPayload : IDragPayload
        {
            public DataObject DataObject { get; } = new DataObject();

            public void SetData(string format, object data) => DataObject.SetData(format, data);
        }
    }
}

namespace Telerik.Windows.DragDrop.Behaviors
{
    /// <summary>Lets a RadListBox drag its selected item into another RadListBox with this behaviour.</summary>
    public class ListBoxDragDropBehavior
    {
        private const string Format = "Telerik.ListBoxItem";
        private Point _start;

        internal void Attach(ListBox listBox)
        {
            listBox.AllowDrop = true;
            listBox.PreviewMouseLeftButtonDown += (_, e) => _start = e.GetPosition(null);
            listBox.MouseMove += (_, e) =>
            {
                var moved = _start - e.GetPosition(null);
                if (e.LeftButton == MouseButtonState.Pressed && listBox.SelectedItem != null
                    && (Math.Abs(moved.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(moved.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    var data = new DataObject(Format, new object[] { listBox, listBox.SelectedItem });
                    System.Windows.DragDrop.DoDragDrop(listBox, data, DragDropEffects.Move);
                }
            };
            listBox.Drop += (_, e) =>
            {
                // In this stub a drop onto the list the item came from does nothing and only the
                // single SelectedItem travels; Telerik's ListBoxDragDropBehavior can also reorder
                // items within one list.
                if (e.Data.GetData(Format) is object[] { Length: 2 } dragged && dragged[0] is ListBox source && source != listBox
                    && source.ItemsSource is IList from && listBox.ItemsSource is IList to)
                {
                    from.Remove(dragged[1]);
                    to.Add(dragged[1]);
                    e.Handled = true;
                }
            };
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadListBox : ListBox
    {
        private ListBoxDragDropBehavior _dragDropBehavior;

        /// <summary>Set once to let the list exchange items with other lists by drag and drop.</summary>
        public ListBoxDragDropBehavior DragDropBehavior
        {
            get => _dragDropBehavior;
            set
            {
                _dragDropBehavior = value;
                value?.Attach(this);
            }
        }
    }
}
