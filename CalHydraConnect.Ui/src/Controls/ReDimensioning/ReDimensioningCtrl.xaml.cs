/*
 * Hosts a Telerik grid of RedimItemViewModel items and keeps the grid's selection and the items'
 * IsSelected flags in step in both directions. Items, commands and switches arrive as dependency
 * properties. Assigning the item list or toggling either show-only switch installs a new filter on
 * the list's default view. A change of RefreshRedimItems does the same and then pushes the
 * IsSelected flags into the grid through UpdateSelectedItemsOfView. Selections the user makes flow
 * back through RadGridView_SelectionChanged, which rewrites the flag of every item.
 * _isRecursiveSelect keeps the selection changes caused by one direction from feeding back into
 * the other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Telerik.Windows.Controls;

namespace CalHydraConnect.Ui.Controls.ReDimensioning
{
    /// <summary>
    /// Interaction logic for ReDimensioningCtrl.xaml
    /// </summary>
    public partial class ReDimensioningCtrl : INotifyPropertyChanged
    {
        public static readonly DependencyProperty SyncSectionsUiCommandProperty =
            DependencyProperty.Register(nameof(SyncSectionsUiCommand), typeof(ICommand), typeof(ReDimensioningCtrl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty ShowSelectionsUiCommandProperty =
            DependencyProperty.Register(nameof(ShowSelectionsUiCommand), typeof(ICommand), typeof(ReDimensioningCtrl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty RedimSelectionsUiCommandProperty =
            DependencyProperty.Register(nameof(RedimSelectionsUiCommand), typeof(ICommand), typeof(ReDimensioningCtrl),
                new PropertyMetadata(null));

        /// <summary>
        /// The value is a List, which raises no collection-change notifications. Adding items to it
        /// therefore does not re-filter; only assigning a different list reference does.
        /// </summary>
        public static readonly DependencyProperty AvailableReDimItemsProperty =
            DependencyProperty.Register(nameof(AvailableReDimItems), typeof(List<RedimItemViewModel>),
                typeof(ReDimensioningCtrl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty SelectionsToCheckboxUiCommandProperty =
            DependencyProperty.Register(nameof(SelectionsToCheckboxUiCommand), typeof(ICommand),
                typeof(ReDimensioningCtrl),
                new PropertyMetadata(null));

        public static readonly DependencyProperty RefreshRedimItemsProperty =
            DependencyProperty.Register(nameof(RefreshRedimItems), typeof(bool), typeof(ReDimensioningCtrl),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ShowOnlyUnequalProperty =
            DependencyProperty.Register(nameof(ShowOnlyUnequal), typeof(bool), typeof(ReDimensioningCtrl),
                new PropertyMetadata(false));

        public static readonly DependencyProperty ShowOnlySelectedProperty =
            DependencyProperty.Register(nameof(ShowOnlySelected), typeof(bool), typeof(ReDimensioningCtrl),
                new PropertyMetadata(false));

        /// <summary>
        /// True while either direction of the sync is running, so the SelectionChanged handler
        /// ignores the changes that this code causes itself.
        /// </summary>
        private bool _isRecursiveSelect;

        public ReDimensioningCtrl()
        {
            InitializeComponent();

            // Any change of RefreshRedimItems, true or false, filters the grid anew and pushes the
            // items' IsSelected flags into it. Setting the same value again raises nothing. The
            // filter also follows new items and the two show-only switches.
            DependencyPropertyDescriptor.FromProperty(RefreshRedimItemsProperty, typeof(ReDimensioningCtrl)).AddValueChanged(this, ReDimensioningPropertyChanged);
            foreach (var property in new[] { AvailableReDimItemsProperty, ShowOnlyUnequalProperty, ShowOnlySelectedProperty })
                DependencyPropertyDescriptor.FromProperty(property, typeof(ReDimensioningCtrl)).AddValueChanged(this, FilterPropertyChanged);
        }

        public bool ShowOnlyUnequal
        {
            get => (bool) GetValue(ShowOnlyUnequalProperty);
            set => SetValue(ShowOnlyUnequalProperty, value);
        }

        public bool ShowOnlySelected
        {
            get => (bool) GetValue(ShowOnlySelectedProperty);
            set => SetValue(ShowOnlySelectedProperty, value);
        }

        public bool RefreshRedimItems
        {
            get => (bool) GetValue(RefreshRedimItemsProperty);
            set => SetValue(RefreshRedimItemsProperty, value);
        }

        public List<RedimItemViewModel> AvailableReDimItems
        {
            get => (List<RedimItemViewModel>) GetValue(AvailableReDimItemsProperty);
            set => SetValue(AvailableReDimItemsProperty, value);
        }

        public ICommand SyncSectionsUiCommand
        {
            get => (ICommand) GetValue(SyncSectionsUiCommandProperty);
            set => SetValue(SyncSectionsUiCommandProperty, value);
        }

        public ICommand ShowSelectionsUiCommand
        {
            get => (ICommand) GetValue(ShowSelectionsUiCommandProperty);
            set => SetValue(ShowSelectionsUiCommandProperty, value);
        }

        public ICommand RedimSelectionsUiCommand
        {
            get => (ICommand) GetValue(RedimSelectionsUiCommandProperty);
            set => SetValue(RedimSelectionsUiCommandProperty, value);
        }

        public ICommand SelectionsToCheckboxUiCommand
        {
            get => (ICommand) GetValue(SelectionsToCheckboxUiCommandProperty);
            set => SetValue(SelectionsToCheckboxUiCommandProperty, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Re-filters with the current IsSelected flags first, then mirrors those same flags into
        /// the grid's selection.
        /// </summary>
        private void ReDimensioningPropertyChanged(object sender, EventArgs e)
        {
            FilterPropertyChanged(sender, e);
            UpdateSelectedItemsOfView();
        }

        /// <summary>
        /// The grid shows the items whose sizes differ when ShowOnlyUnequal is set, the selected
        /// ones when ShowOnlySelected is set, those meeting both when both are set, else all.
        /// </summary>
        private void FilterPropertyChanged(object sender, EventArgs e)
        {
            // With no list assigned there is no view to filter, so the call does nothing.
            if (AvailableReDimItems == null)
                return;

            // The lambda reads both switches each time it runs. Assigning a new delegate makes the
            // view evaluate every item again. Any StatusColor other than Equal counts as unequal,
            // so Red, Green and Varia items all stay visible under ShowOnlyUnequal.
            CollectionViewSource.GetDefaultView(AvailableReDimItems).Filter = item => item is RedimItemViewModel dimItem
                && (!ShowOnlyUnequal || dimItem.StatusColor != StatusColor.Equal)
                && (!ShowOnlySelected || dimItem.IsSelected);
        }

        private void RadGridView_SelectionChanged(object sender, SelectionChangeEventArgs e)
        {
            if (_isRecursiveSelect)
                return;

            try
            {
                _isRecursiveSelect = true;
                // If the grid or its selection is null, the set is empty and every item gets
                // deselected.
                var selectedItems = this.GridView
                    ?.SelectedItems
                    ?.Cast<RedimItemViewModel>().ToHashSet() ?? [];

                // Every item in the list is updated, so each item that is missing from the grid's
                // selection ends up with IsSelected false.
                foreach (var dimItem in AvailableReDimItems)
                {
                    dimItem.IsSelected = selectedItems.Contains(dimItem);
                }
            }
            finally
            {
                // Reset in finally so that an exception cannot leave the selection handler
                // switched off for good.
                _isRecursiveSelect = false;
            }
        }

        /// <summary>
        /// Called when RefreshRedimItems changes, and it can also be called from outside. Each item
        /// is added to or removed from the grid selection according to its flag. The guard keeps
        /// the SelectionChanged events these edits raise from writing the flags back.
        /// </summary>
        public void UpdateSelectedItemsOfView()
        {
            if (GridView?.SelectedItems == null)
                return;

            try
            {
                _isRecursiveSelect = true;

                foreach (var dimItem in AvailableReDimItems)
                {
                    if (!dimItem.IsSelected)
                    {
                        GridView.SelectedItems.Remove(dimItem);
                    }
                    else
                    {
                        GridView.SelectedItems.Add(dimItem);
                    }
                }
            }
            finally
            {
                _isRecursiveSelect = false;
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares with the default equality for T, stores the value and raises PropertyChanged
        /// only when the value differs, and reports whether it changed.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
