/*
 * Holds the dialog state: three fixed trades, each with its own list of media layers, plus the
 * store of known piping systems and a search text. Each layer keeps the piping systems assigned to
 * it. AvailablePipingSystems is recomputed on every read as the store minus everything assigned
 * anywhere, then filtered and sorted. Changes to a layer's list, to the store or to the search
 * text each announce that derived list, so bound views read it again. Choosing a trade makes
 * AvailableDendritLayers the trade's own layer list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Dendrit.Api.CalHydra;
using Dendrit.Api.Upw;
using CalHydraConnect.Ui.PipeSystemMapping.Implementation.Controls;
using System;
using System.Windows.Media.Imaging;
using Dendrit.Ui.Wpf.ViewModels;

namespace CalHydraConnect.Ui.PipeSystemMapping.Implementation.Controls.ViewModels
{
    public sealed class PipeSystemMappingViewModel : DendritDialogViewModel
    {
        private ObservableCollection<PipingSystemStoreItem> _pipingSystemsStore;
        private DendritTrade _selectedDendritTrade;
        private CalHydraTrade _initialTrade;
        
        private string _searchPattern = string.Empty;
        
        public PipeSystemMappingViewModel()
        {
            // Add below throws on a repeated name, so each trade name can appear only once.
            Dictionary<string, DendritTrade> tradesByName = new Dictionary<string, DendritTrade>();
            
            List<DendritMediumToRevitMediaMapping> water =
            [
                new DendritMediumToRevitMediaMapping(UpwMedium.HotWater),
                new DendritMediumToRevitMediaMapping(UpwMedium.ColdWater),
                new DendritMediumToRevitMediaMapping(UpwMedium.CoolingWater),
                new DendritMediumToRevitMediaMapping(UpwMedium.HeatingWater),
                new DendritMediumToRevitMediaMapping(UpwMedium.FireExtinguishingWater),
                new DendritMediumToRevitMediaMapping(UpwMedium.RainWater),
                new DendritMediumToRevitMediaMapping(UpwMedium.Special),
            ];
            
            List<DendritMediumToRevitMediaMapping> extractionSanitaryAndRainWater =
            [
                new DendritMediumToRevitMediaMapping(UpwMedium.BlackAndGreyWater),
                new DendritMediumToRevitMediaMapping(UpwMedium.BlackWater),
                new DendritMediumToRevitMediaMapping(UpwMedium.GreyWater),
                new DendritMediumToRevitMediaMapping(UpwMedium.OtherDrainage),
                new DendritMediumToRevitMediaMapping(UpwMedium.BlackAndGreyWaterSecondary),
                new DendritMediumToRevitMediaMapping(UpwMedium.BlackWaterSecondary),
                new DendritMediumToRevitMediaMapping(UpwMedium.GreyWaterSecondary),
                new DendritMediumToRevitMediaMapping(UpwMedium.OtherDrainageSecondary),
                new DendritMediumToRevitMediaMapping(UpwMedium.CondensateDrainage),
                new DendritMediumToRevitMediaMapping(UpwMedium.PluvialDrainage),
                new DendritMediumToRevitMediaMapping(UpwMedium.DrainableWater),
            ];
            
            List<DendritMediumToRevitMediaMapping> gas =
            [
                new DendritMediumToRevitMediaMapping(UpwMedium.NaturalGas),
                new DendritMediumToRevitMediaMapping(UpwMedium.Propane),
                new DendritMediumToRevitMediaMapping(UpwMedium.Butane),
                new DendritMediumToRevitMediaMapping(UpwMedium.Other),
            ];

            // The assembly name goes into pack URIs that load the trade images from this
            // assembly's resources.
            string currentAssemblyName = Assembly.GetExecutingAssembly().GetName().Name!;
            
            DendritTrade dendritTradeWater = new DendritTrade(CalHydraTrade.PlumbingWater)
            {
                Layers = water,
                ImageSource = new BitmapImage(new Uri($"pack://application:,,,/{currentAssemblyName};component/Images/water_tap.png"))
            };
            
            DendritTrade dendritTradeWasteWater = new DendritTrade(CalHydraTrade.WasteWater)
            {
                Layers = extractionSanitaryAndRainWater,
                ImageSource = new BitmapImage(new Uri($"pack://application:,,,/{currentAssemblyName};component/Images/toilet.png"))
            };
            
            // The heating trade takes the gas media list as its layers.
            DendritTrade dendritTradeHeating = new DendritTrade(CalHydraTrade.Heating)
            {
                Layers = gas,
                ImageSource = new BitmapImage(new Uri($"pack://application:,,,/{currentAssemblyName};component/Images/thermometer.png"))
            };
            
            tradesByName.Add(dendritTradeWater.Name, dendritTradeWater);    
            tradesByName.Add(dendritTradeWasteWater.Name, dendritTradeWasteWater);    
            tradesByName.Add(dendritTradeHeating.Name, dendritTradeHeating);

            AvailableDendritTrades = tradesByName.Select(el => el.Value).ToList();
            // The available list is derived from the store and the layers, so a change of a layer
            // announces it anew.
            foreach (DendritMediumToRevitMediaMapping layer in AvailableDendritTrades.SelectMany(t => t.Layers))
                layer.PipingSystems.CollectionChanged += (_, _) => OnPropertyChanged(nameof(AvailablePipingSystems));
            // This runs while InitialTrade still holds its default value, and Single throws unless
            // exactly one trade matches. The InitialTrade setter returns early for an equal value,
            // so this line is the only place a trade is selected when a caller passes that
            // default.
            SelectedDendritTrade = AvailableDendritTrades.Single(dt => dt.CalHydraTrade == InitialTrade);
        }
        
        public ObservableCollection<PipingSystemStoreItem> PipingSystemsStore
        {
            get => _pipingSystemsStore;
            set
            {
                // Equals compares the collections by reference, so assigning a new collection with
                // the same contents still notifies.
                if (Equals(value, _pipingSystemsStore)) return;
                _pipingSystemsStore = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(AvailablePipingSystems));
            }
        }
        
        public string SearchPattern
        {
            get => _searchPattern;
            set
            {
                // Only the derived list is announced; SearchPattern itself raises no change
                // notification.
                if (value == _searchPattern) return;
                _searchPattern = value;
                OnPropertyChanged(nameof(AvailablePipingSystems));
            }
        }
        
        private IEnumerable<PipingSystemStoreItem> FilterAvailablePipingSystems()
        {
            // Systems assigned in any layer of any trade count as taken, not only those of the
            // selected trade.
            List<PipingSystemStoreItem> takenItems = AvailableDendritTrades
                .SelectMany(p => p.Layers)
                .SelectMany(t => t.PipingSystems)
                .ToList();

            // Except compares store items by reference and also removes duplicates from the store.
            IEnumerable<PipingSystemStoreItem> availableItems = PipingSystemsStore.Except(takenItems);
            
            // Matching is a case-insensitive substring test, and an empty pattern matches every
            // name. Example: store Main, Pump and Tank, with Pump assigned and pattern "A", yields
            // Main and Tank.
            IEnumerable<PipingSystemStoreItem> filteredItems = availableItems
                .Where(t => t.PipingSystemName.ToLower().Contains(_searchPattern.ToLower()));

            // ToList fixes the result at the moment it is read; later changes reach the view only
            // through a new notification.
            return filteredItems.OrderBy(it => it.PipingSystemName).ToList();
        }
        
        public IEnumerable<PipingSystemStoreItem> AvailablePipingSystems => FilterAvailablePipingSystems();
        
        public DendritTrade SelectedDendritTrade
        {
            get => _selectedDendritTrade;
            set
            {
                // SetAvailableLayers runs before the notification, so listeners on
                // SelectedDendritTrade already see the matching layers.
                if (Equals(value, _selectedDendritTrade)) return;
                _selectedDendritTrade = value;
                SetAvailableLayers();
                OnPropertyChanged();
            }
        }

        private void SetAvailableLayers()
        {
            // This is the same list instance as the trade's Layers, so edits through
            // AvailableDendritLayers change the trade itself.
            AvailableDendritLayers = SelectedDendritTrade.Layers;
            OnPropertyChanged(nameof(AvailableDendritLayers));
        }

        public List<DendritTrade> AvailableDendritTrades { get; set; }
        public List<DendritMediumToRevitMediaMapping> AvailableDendritLayers { get; set; }

        public CalHydraTrade InitialTrade
        {
            get => _initialTrade;
            set
            {
                if (value == _initialTrade) return;
                // The trade is selected before the field changes, so if Single throws for an
                // unknown trade, InitialTrade keeps its old value.
                SelectedDendritTrade = AvailableDendritTrades.Single(dt => dt.CalHydraTrade == value);
                
                _initialTrade = value;
                
                OnPropertyChanged();
            }
        }
    }
}
