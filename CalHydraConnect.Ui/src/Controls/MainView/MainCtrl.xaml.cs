/*
 * The main panel: it offers three fixed trades to pick from, maps the selected tab to a
 * perspective, and holds a set of command dependency properties the host fills in. Tab selection
 * and license state meet in SelectedPerspective, and a missing license forces the License
 * perspective and tab. Picking a trade through SelectedTradeViewModel raises PropertyChanged and
 * then SelectedTradeChanged, while SetSelectedTrade lets the host set the trade with only
 * PropertyChanged. Drag starts in the predefined families child are re-raised from this control.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Dendrit.Api.CalHydra;
using Dendrit.Common.Utilities.Attributes;
using Telerik.Windows.Controls;
using CalHydraConnect.Ui.Controls.PredefinedFamilies;

namespace CalHydraConnect.Ui.Controls.MainView
{
    public partial class MainCtrl : INotifyPropertyChanged
    {
        /// <summary>
        /// Built once in the constructor and never replaced; selection compares these instances by
        /// reference, so a trade view model created elsewhere never matches one of them.
        /// </summary>
        private readonly TradeViewModel[] _availableTrades;

        /// <summary>
        /// Plain backing field rather than a dependency property, so bindings learn of changes only
        /// through PropertyChanged.
        /// </summary>
        private TradeViewModel _selectedTradeViewModel;

        public MainCtrl()
        {
            // Called before InitializeComponent loads the markup, whose tab items are Telerik
            // RadTabItem instances.
            TelerikInitializer.LoadTelerikLibrariesWorkaround();
            // Filled before InitializeComponent so AvailableTrades already holds the three trades
            // when the markup's bindings first read it.
            _availableTrades = [
                new TradeViewModel(CalHydraTrade.PlumbingWater, "TrinkwasserGewerk.png"),
                new TradeViewModel(CalHydraTrade.Heating, "HeizungGewerk.png"),
                new TradeViewModel(CalHydraTrade.WasteWater, "AbwasserGewerk.png")
            ];
            InitializeComponent();

            // rbArchitecture exists only after InitializeComponent, so it is checked here and not
            // before.
            this.rbArchitecture.IsChecked = true;
        }

        public IEnumerable<TradeViewModel> AvailableTrades => _availableTrades;

        /// <summary>
        /// Each ICommand property below defaults to null and is set by the host; this class only
        /// stores the command and never runs it itself.
        /// </summary>
        public ICommand Import2CalHydraCommand
        {
            get { return (ICommand)GetValue(Import2CalHydraCommandProperty); }
            set { SetValue(Import2CalHydraCommandProperty, value); }
        }

        public static readonly DependencyProperty Import2CalHydraCommandProperty =
            DependencyProperty.Register("Import2CalHydraCommand", typeof(ICommand), typeof(MainCtrl),
                new PropertyMetadata(null));

        public ICommand ClearCacheCommand
        {
            get { return (ICommand)GetValue(ClearCacheCommandProperty); }
            set { SetValue(ClearCacheCommandProperty, value); }
        }

        public static readonly DependencyProperty ClearCacheCommandProperty =
            DependencyProperty.Register("ClearCacheCommand", typeof(ICommand), typeof(MainCtrl),
                new PropertyMetadata(null));

        public ICommand ShowPipeSystemMappingCommand
        {
            get { return (ICommand)GetValue(ShowPipeSystemMappingCommandProperty); }
            set { SetValue(ShowPipeSystemMappingCommandProperty, value); }
        }

        public static readonly DependencyProperty ShowPipeSystemMappingCommandProperty =
            DependencyProperty.Register("ShowPipeSystemMappingCommand", typeof(ICommand), typeof(MainCtrl),
                new PropertyMetadata(null));

        public ICommand ShowFamilyMappingsCommand
        {
            get { return (ICommand)GetValue(ShowFamilyMappingsCommandProperty); }
            set { SetValue(ShowFamilyMappingsCommandProperty, value); }
        }

        public static readonly DependencyProperty ShowFamilyMappingsCommandProperty =
            DependencyProperty.Register("ShowFamilyMappingsCommand", typeof(ICommand), typeof(MainCtrl),
                new PropertyMetadata(null));

        public ICommand ShowAreaMappingCommand
        {
            get { return (ICommand)GetValue(ShowAreaMappingCommandProperty); }
            set { SetValue(ShowAreaMappingCommandProperty, value); }
        }

        public static readonly DependencyProperty ShowAreaMappingCommandProperty =
            DependencyProperty.Register("ShowAreaMappingCommand", typeof(ICommand), typeof(MainCtrl),
                new PropertyMetadata(null));

        public ICommand ShowPipeTypeMappingCommand
        {
            get { return (ICommand)GetValue(ShowPipeTypeMappingCommandProperty); }
            set { SetValue(ShowPipeTypeMappingCommandProperty, value); }
        }

        public static readonly DependencyProperty ShowPipeTypeMappingCommandProperty =
            DependencyProperty.Register("ShowPipeTypeMappingCommand", typeof(ICommand), typeof(MainCtrl),
                new PropertyMetadata(null));

        public ICommand Import2RevitCommand
        {
            get { return (ICommand)GetValue(Import2RevitCommandProperty); }
            set { SetValue(Import2RevitCommandProperty, value); }
        }

        public static readonly DependencyProperty Import2RevitCommandProperty =
            DependencyProperty.Register("Import2RevitCommand", typeof(ICommand), typeof(MainCtrl),
                new PropertyMetadata(null));

        public ICommand ShowMessagesToolViewCommand
        {
            get { return (ICommand)GetValue(ShowMessagesToolViewCommandProperty); }
            set { SetValue(ShowMessagesToolViewCommandProperty, value); }
        }

        public static readonly DependencyProperty ShowMessagesToolViewCommandProperty =
            DependencyProperty.Register("ShowMessagesToolViewCommand", typeof(ICommand), typeof(MainCtrl),
                new PropertyMetadata(null));

        public ICommand FlipElementCommand
        {
            get { return (ICommand)GetValue(FlipElementCommandProperty); }
            set { SetValue(FlipElementCommandProperty, value); }
        }

        public static readonly DependencyProperty FlipElementCommandProperty =
            DependencyProperty.Register("FlipElementCommand", typeof(ICommand), typeof(MainCtrl),
                new PropertyMetadata(null));

        public ICommand LoadLabelFamiliesUiCommand
        {
            get { return (ICommand)GetValue(LoadLabelFamiliesUiCommandProperty); }
            set { SetValue(LoadLabelFamiliesUiCommandProperty, value); }
        }

        public static readonly DependencyProperty LoadLabelFamiliesUiCommandProperty =
            DependencyProperty.Register("LoadLabelFamiliesUiCommand", typeof(ICommand), typeof(MainCtrl),
                new PropertyMetadata(null));

        public ICommand CreateRoomBookUiCommand
        {
            get { return (ICommand)GetValue(CreateRoomBookUiCommandProperty); }
            set { SetValue(CreateRoomBookUiCommandProperty, value); }
        }

        public static readonly DependencyProperty CreateRoomBookUiCommandProperty =
            DependencyProperty.Register("CreateRoomBookUiCommand", typeof(ICommand), typeof(MainCtrl),
                new PropertyMetadata(null));

        public ICommand ShowLicenseManagerCommand
        {
            get { return (ICommand)GetValue(ShowLicenseManagerCommandProperty); }
            set { SetValue(ShowLicenseManagerCommandProperty, value); }
        }

        public static readonly DependencyProperty ShowLicenseManagerCommandProperty =
            DependencyProperty.Register("ShowLicenseManagerCommand", typeof(ICommand), typeof(MainCtrl),
                new PropertyMetadata(null));

        /// <summary>
        /// Starts as Draw and is set from two places: the tab selection handler and the license
        /// callback.
        /// </summary>
        public PerspectiveType SelectedPerspective
        {
            get { return (PerspectiveType)GetValue(SelectedPerspectiveProperty); }
            set { SetValue(SelectedPerspectiveProperty, value); }
        }

        public static readonly DependencyProperty SelectedPerspectiveProperty =
            DependencyProperty.Register("SelectedPerspective", typeof(PerspectiveType), typeof(MainCtrl),
                new PropertyMetadata(PerspectiveType.Draw));

        public bool IsLicenseAvailable
        {
            get { return (bool)GetValue(IsLicenseAvailableProperty); }
            set { SetValue(IsLicenseAvailableProperty, value); }
        }

        public static readonly DependencyProperty IsLicenseAvailableProperty =
            DependencyProperty.Register(
                "IsLicenseAvailable",
                typeof(bool),
                typeof(MainCtrl),
                new PropertyMetadata(false, IsLicenseAvailablePropertyCallback));

        /// <summary>
        /// Fires only on a change, so the initial false never calls it. When the license turns off,
        /// the perspective becomes License here, but the selected tab stays as it is until the next
        /// tab change. For example, true then false sets License, while false then true leaves the
        /// perspective unchanged.
        /// </summary>
        private static void IsLicenseAvailablePropertyCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (MainCtrl)d;
            if (!control.IsLicenseAvailable)
                control.SelectedPerspective = PerspectiveType.License;
        }

        public RoomImportMode SelectedRoomImportMode
        {
            get { return (RoomImportMode)GetValue(SelectedRoomImportModeProperty); }
            set { SetValue(SelectedRoomImportModeProperty, value); }
        }

        /// <summary>
        /// Binds two-way by default, so a binding in markup writes the chosen mode back to its
        /// source without stating Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty SelectedRoomImportModeProperty =
            DependencyProperty.Register("SelectedRoomImportMode", typeof(RoomImportMode), typeof(MainCtrl),
                new FrameworkPropertyMetadata(RoomImportMode.None, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public TradeViewModel SelectedTradeViewModel
        {
            get => _selectedTradeViewModel;
            set
            {
                // Reference comparison, so reassigning the same instance raises nothing. The new
                // value must not be null, since its Id is read for the event arguments.
                if (_selectedTradeViewModel != value)
                {
                    // Kept to report the previous trade; on the first selection it is null, so
                    // OldActiveTrade is null.
                    var oldTradeViewModel = _selectedTradeViewModel;
                    _selectedTradeViewModel = value;
                    // PropertyChanged is raised before SelectedTradeChanged, so trade-change
                    // handlers already read the new selection.
                    OnPropertyChanged(nameof(SelectedTradeViewModel));
                    SelectedTradeChanged?.Invoke(this, new TradeChangedEventArgs(oldTradeViewModel?.Id, value.Id));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<TradeChangedEventArgs> SelectedTradeChanged;

        private void PredefinedFamiliesCtrl_OnBeginDragFamilyTreeItem(object sender, DragDropData e)
        {
            // Re-raised with this control as the sender, so listeners subscribe here and not on
            // the child.
            BeginDragFamilyTreeItem?.Invoke(this, e);
        }

        public event EventHandler<DragDropData> BeginDragFamilyTreeItem;

        public void UpdatePredefinedFamilies(CalHydraTrade activeTrade)
        {
            PredefinedFamiliesCtrl.UpdatePredefinedFamilies(activeTrade);
        }

        private void TabControl_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event, so changes that add nothing or come
            // from other selectors inside the tabs also arrive here. They are ignored unless the
            // first added item is a RadTabItem.
            if (e?.AddedItems == null || e.AddedItems.Count == 0)
                return;

            if (e.AddedItems[0] is not RadTabItem tabItem)
                return;

            PerspectiveType perspectiveType;
            // Without a license, every tab choice is sent back to the license tab. Setting
            // SelectedItem raises SelectionChanged again with LicenseTabItem, which maps to the
            // same tab. The second pass therefore changes nothing, and the re-entry stops.
            if (!IsLicenseAvailable)
            {
                TabControl.SelectedItem = LicenseTabItem;
                perspectiveType = PerspectiveType.License;
            }
            else
            {
                perspectiveType = TabItemToPerspectiveType(tabItem);
            }

            SelectedPerspective = perspectiveType;
        }

        /// <summary>
        /// Matches by reference against the four named tabs; any other RadTabItem throws a
        /// NotImplementedException naming the tab.
        /// </summary>
        private PerspectiveType TabItemToPerspectiveType(RadTabItem tabItem)
        {
            if (tabItem == DrawingTabItem)
                return PerspectiveType.Draw;
            if (tabItem == TransferTabItem) 
                return PerspectiveType.Transfer;  
            if (tabItem == ResultsTabItem) 
                return PerspectiveType.Results; 
            if (tabItem == LicenseTabItem) 
                return PerspectiveType.License; 

            throw new NotImplementedException($"Es gibt noch keine Perspektive für das Tab '{tabItem.Name}'.");
        }

        /// <summary>
        /// Writes the backing field directly, so only PropertyChanged fires and
        /// SelectedTradeChanged does not. Null, or a trade absent from the list, leaves no
        /// selection; e.g. Heating picks the second entry.
        /// </summary>
        public void SetSelectedTrade(CalHydraTrade? selectedTrade)
        {
            _selectedTradeViewModel = selectedTrade == null
                ? null
                : _availableTrades.FirstOrDefault(t => t.Id == selectedTrade);
            OnPropertyChanged(nameof(SelectedTradeViewModel));
        }


        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Equal values under the default comparer return false without notifying. Otherwise the
        /// field is set and PropertyChanged carries the caller's name.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }


    /// <summary>
    /// Event data for SelectedTradeChanged: the old trade is nullable because the first selection
    /// has no predecessor, while the new trade always has a value.
    /// </summary>
    public class TradeChangedEventArgs
    {
        public CalHydraTrade? OldActiveTrade { get; }

        public CalHydraTrade NewActiveTrade { get; }

        public TradeChangedEventArgs(CalHydraTrade? oldActiveTrade, CalHydraTrade newActiveTrade)
        {
            OldActiveTrade = oldActiveTrade;
            NewActiveTrade = newActiveTrade;
        }
    }


    /// <summary>
    /// One selectable trade: its id, the display name from GetDisplayValue on that id, and an icon
    /// loaded from the image name given at construction.
    /// </summary>
    public class TradeViewModel
    {
        public CalHydraTrade Id { get; }
        public string Name { get; }
        public ImageSource Image { get; }

        public TradeViewModel(CalHydraTrade id, string imageName)
        {
            Id = id;
            Name = id.GetDisplayValue();
            Image = GetImage(imageName);
        }

        private BitmapImage GetImage(string imageName)
        {
            // Builds a pack URI into the CalHydraConnect.Ui assembly's resources; e.g.
            // HeizungGewerk.png resolves to that file in the assembly's Images folder.
            var imageUri = $@"pack://application:,,,/CalHydraConnect.Ui;component/Images/{imageName}";
            return new BitmapImage(new Uri(imageUri));
        }
    }

}
