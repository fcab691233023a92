/*
 * Splits a list of Revit areas into Dachflächen, Freiflächen and a filtered list of the areas
 * still unassigned. Init fills both lists from a stored AreaMapping by UniqueId, restores its
 * search text and builds the filtered list. Each later change to SearchPattern rebuilds the
 * filtered list. GetAreasMappings turns the two lists back into an AreaMapping of ids, so a
 * mapping passed through Init and then GetAreasMappings keeps its matching ids and its pattern.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CalHydraConnect.Services.Contracts.Components.Revit;
using CalHydraConnect.Ui.AreaMapping.Contracts;
using RevitArea = CalHydraConnect.Services.Contracts.Components.Revit.RevitArea;
using Dendrit.Ui.Wpf.ViewModels;

namespace CalHydraConnect.Ui.AreaMapping.Implementation.Controls.ViewModels
{
    public sealed class AreaMappingViewModel : DendritDialogViewModel
    {
        #region Fields

        /// <summary>
        /// Holds the full area list from Init and is null until Init runs, so SearchPattern must
        /// not change before then.
        /// </summary>
        private IReadOnlyList<RevitArea> _availableFlächen;
        private string _searchPattern = string.Empty;

        #endregion

        #region  Constructors

        public AreaMappingViewModel()
        {
            Dachflächen = [];
            Freiflächen = [];
            AvailableFlächenFiltered = [];
        }

        #endregion

        public ObservableCollection<RevitArea> AvailableFlächenFiltered { get; set; }

        public ObservableCollection<RevitArea> Dachflächen { get; set; }

        public ObservableCollection<RevitArea> Freiflächen { get; set; }

        public string SearchPattern
        {
            get => _searchPattern;
            set
            {
                if (value == _searchPattern)
                    return;
                _searchPattern = value;
                FilterAvailableFlächen();
            }
        }

        #region Methods

        public void Init(IReadOnlyList<RevitArea> revitAreas, Contracts.AreaMapping areaMapping)
        {
            _availableFlächen = revitAreas;
            foreach (RevitArea fläche in _availableFlächen)
            {
                foreach (string id in areaMapping.FreiflächenIds)
                {
                    // Areas are matched by UniqueId; ids with no matching area are dropped, and an
                    // id listed twice adds its area twice.
                    if (fläche.UniqueId == id)
                        Freiflächen.Add(fläche);
                }

                foreach (string id in areaMapping.DachflächenIds)
                {
                    if (fläche.UniqueId == id)
                        Dachflächen.Add(fläche);
                }
            }

            // The filter stored with the mapping comes back with it.
            _searchPattern = areaMapping.AreaSearchPattern ?? string.Empty;
            // The field is set directly, which skips the setter's filtering, so the change is
            // announced here for bindings.
            OnPropertyChanged(nameof(SearchPattern));

            FilterAvailableFlächen();
            AvailableFlächenFiltered.CollectionChanged += AvailableFlächenCollectionChanged;
        }

        // Methode zum Filtern der verfügbaren Flächen
        private void FilterAvailableFlächen()
        {
            AvailableFlächenFiltered.Clear();

            foreach (RevitArea fläche in _availableFlächen)
            {
                // Case-insensitive substring match: the pattern "nord" keeps "2 - Dach Nord", and
                // an empty pattern keeps every area.
                if (!fläche.IndexAndName.ToLower().Contains(_searchPattern.ToLower()))
                    continue;

                // Areas already in either list are left out, so an area appears in only one of the
                // three lists.
                if (Dachflächen.Any(d => d.UniqueId == fläche.UniqueId))
                    continue;

                if (Freiflächen.Any(d => d.UniqueId == fläche.UniqueId))
                    continue;

                AvailableFlächenFiltered.Add(fläche);
            }
        }

        public Contracts.AreaMapping GetAreasMappings()
        {
            // Ids follow the current list order, and the pattern is stored so that Init can
            // restore it.
            return new Contracts.AreaMapping(Dachflächen.Select(d => d.UniqueId).ToArray(), Freiflächen.Select(d => d.UniqueId).ToArray(), SearchPattern);
        }

        #region EventHandling

        private void AvailableFlächenCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
        }

        #endregion

        #endregion
    }
}
