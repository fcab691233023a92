/*
 * Opens the mapping dialog and seeds its view model with the known piping systems and a previously
 * saved mapping. When the user confirms, the assignments are turned back into a new mapping. Saved
 * entries are matched to store items by name and placed into the layer with the same medium.
 * Entries without a match are dropped silently. The result is built from every piping system in
 * every layer of every trade, so it reflects what the dialog holds and not the input mapping.
 */
using System.Collections.Generic;
using System.Linq;
using Dendrit.Api.CalHydra;
using CalHydraConnect.Ui.Extensions;
using CalHydraConnect.Ui.PipeSystemMapping.Contracts;
using CalHydraConnect.Ui.PipeSystemMapping.Implementation.Controls.ViewModels;
using System.Collections.ObjectModel;

namespace CalHydraConnect.Ui.PipeSystemMapping.Implementation.Controls
{
    /// <summary>
    /// Interaction logic for PipeSystemMappingDialog.xaml
    /// </summary>
    public partial class PipeSystemMappingDialog
    {
        public PipeSystemMappingDialog()
        {
            ViewModel = new PipeSystemMappingViewModel();
            DataContext = ViewModel;
            InitializeComponent();
        }

        public PipeSystemMappingViewModel ViewModel { get; set; }

        internal Contracts.PipeSystemMapping Execute(IEnumerable<PipingSystemStoreItem> pipingSystems, Contracts.PipeSystemMapping pipeSystemMapping, CalHydraTrade currentTrade)
        {
            ViewModel.PipingSystemsStore = new ObservableCollection<PipingSystemStoreItem>(pipingSystems);

            foreach (PipeSystemMappingItem item in pipeSystemMapping.Items)
            {
                // SingleOrDefault throws if two store items share a name, so store names must be
                // unique.
                PipingSystemStoreItem? pipingSystemStoreItem =
                    ViewModel.PipingSystemsStore
                        .Where(it => it.PipingSystemName == item.PipingSystemId)
                        .SingleOrDefault();

                if (pipingSystemStoreItem is null) continue;

                // The search covers the layers of all trades, so a medium may appear in only one
                // layer overall; a second match throws.
                DendritMediumToRevitMediaMapping? dendritMediumToRevitMediaMapping =
                    ViewModel.AvailableDendritTrades
                        .SelectMany(t => t.Layers.Where(l => l.UpwMedium == item.UpwMedium))
                        .SingleOrDefault();

                dendritMediumToRevitMediaMapping?.PipingSystems.Add(pipingSystemStoreItem);
            }

            // This is set after restoring so the dialog opens on the caller's trade; the setter
            // selects the matching trade and its layers.
            ViewModel.InitialTrade = currentTrade;

            // Cancel or close returns null, and any changes made in the dialog are discarded.
            if (ShowDialog() != true) return null;

            List<PipeSystemMappingItem> items = [];

            foreach (DendritTrade dendritTrade in ViewModel.AvailableDendritTrades)
            {
                IEnumerable<PipeSystemMappingItem> pipingSystemMappingItems = dendritTrade.Layers
                    .SelectMany(el => el.PipingSystems
                        .Select(it => new PipeSystemMappingItem(it.PipingSystemName, el.UpwMedium)));

                items.AddRange(pipingSystemMappingItems);
            }
            
            return new Contracts.PipeSystemMapping(items.ToArray());
        }
    }

    public static class PipeSystemMappingDialogFactory
    {
        public static Contracts.PipeSystemMapping Execute(IEnumerable<PipingSystemStoreItem> pipingSystems, Contracts.PipeSystemMapping pipeSystemMapping, CalHydraTrade currentTrade)
        {
            PipeSystemMappingDialog dialog = new PipeSystemMappingDialog();
            // The owner must be set before Execute, because Execute shows the dialog modally.
            dialog.SetOwnerToMainWindow();
            
            return dialog.Execute(pipingSystems, pipeSystemMapping, currentTrade);
        }
    }
}
