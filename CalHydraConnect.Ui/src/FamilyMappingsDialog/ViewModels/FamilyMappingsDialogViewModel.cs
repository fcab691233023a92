/*
 * Builds the editable rows of a dialog that maps Revit families to Dendrit components of one
 * CalHydra trade, and turns those rows back into FamilyMapping records. The constructor loads the
 * trade's components once, groups them into category lists, then creates one row per family,
 * filling connection and parameter items from any input mapping with the same family id, and
 * selects the first row. Selecting a row swaps the connection and parameter sub view models shown
 * beside the list. Import rebuilds every row from a file and raises RequestRebind, and export
 * writes the current rows as XML. Ok checks the rows, may ask the user, and sets OutputMappings
 * only on the accepting path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using CalHydraConnect.Services.Contracts.Components.Dendrit;
using CalHydraConnect.Services.Contracts.Components.Revit;
using CalHydraConnect.Services.FamilyMappings.Contract;
using CalHydraConnect.Ui.Persistence;
using Dendrit.Api.ComponentParameter;
using Dendrit.Api.CalHydra;
using Dendrit.Common.XmlSerialization;
using Dendrit.Ui.Wpf.Commands;
using Dendrit.Ui.Wpf.ViewModels;
using Microsoft.Win32;

namespace CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels
{
    public class FamilyMappingsDialogViewModel : DendritDialogViewModel
    {
        private const string ComponentsMappingExtension = ".componentsMapping";
        /// <summary>
        /// Keyed by component id, as the TryGetValue lookup with mapping.ComponentId shows; it is
        /// fetched once in the constructor and reused when an import rebuilds the rows.
        /// </summary>
        private readonly IReadOnlyDictionary<string, DendritComponent> _dendritComponents;
        private readonly IEnumerable<RevitFamily> _revitFamilies;
        private readonly CalHydraTrade _trade;

        private ConnectionMappingControlViewModel _connectionMappingControlViewModel;
        private ParameterMappingControlViewModel _parameterMappingControlViewModel;
        private MappingRowViewModel _selectedMapping;
        /// <summary>
        /// Static, so the last chosen import or export path is shared by every instance and
        /// suggested again the next time either file dialog opens.
        /// </summary>
        private static string _importExportFileName;

        public FamilyMappingsDialogViewModel(
                IEnumerable<RevitFamily> revitFamilies,
                IEnumerable<FamilyMapping> inputMappings,
                CalHydraTrade trade)
        {
            _trade = trade;
            _revitFamilies = revitFamilies;
            _dendritComponents = DendritComponentsRetriever.Instance.GetComponents(trade);

            ImportFamilyMappingsUiCommand = new DelegateCommand(OnImportFamilyMappings);
            ExportFamilyMappingsUiCommand = new DelegateCommand(OnExportFamilyMappings);

            CreateItems(inputMappings);

            // The desktop default is only used while no path has been remembered yet; after one
            // import or export, later dialogs start from that file instead.
            if (string.IsNullOrEmpty(_importExportFileName))
            {
                // Gives a name such as "<user name>.componentsMapping" in the user's desktop
                // folder.
                _importExportFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Environment.UserName + ComponentsMappingExtension);
            }
        }

        public ICommand ImportFamilyMappingsUiCommand { get; }

        public ICommand ExportFamilyMappingsUiCommand { get; }

        /// <summary>
        /// Rebuilt on every CreateItems call; entry 0 is always the all-components list and the
        /// per-category lists follow in key order.
        /// </summary>
        public CategoryViewModel[] AvailableCategories { get; set; }

        public List<MappingRowViewModel> MappingItems { get; set; }

        /// <summary>
        /// Stays unset until OnOk reaches its final step.
        /// </summary>
        public IEnumerable<FamilyMapping> OutputMappings { get; private set; }

        /// <summary>
        /// Raised only after a successful import has replaced the rows.
        /// </summary>
        public event Action RequestRebind;

        public ConnectionMappingControlViewModel ConnectionMappingControlViewModel
        {
            get
            {
                return _connectionMappingControlViewModel;
            }
            set
            {
                _connectionMappingControlViewModel = value;
                OnPropertyChanged();
            }
        }

        public ParameterMappingControlViewModel ParameterMappingControlViewModel
        {
            get
            {
                return _parameterMappingControlViewModel;
            }
            set
            {
                _parameterMappingControlViewModel = value;
                OnPropertyChanged();
            }
        }

        public MappingRowViewModel SelectedMapping
        {
            get
            {
                return _selectedMapping;
            }
            set
            {
                // Setting the same row again returns early, so the detail view models are not
                // replaced and no change is raised.
                if (Equals(value, _selectedMapping))
                {
                    return;
                }

                _selectedMapping = value;
                // The null-conditional access lets a null selection, such as when there are no
                // families, clear both detail panes.
                ConnectionMappingControlViewModel = _selectedMapping?.ConnectionMappingControlViewModel;
                ParameterMappingControlViewModel = _selectedMapping?.ParameterMappingControlViewModel;
                OnPropertyChanged();
            }
        }

        private void CreateItems(IEnumerable<FamilyMapping> inputMappings)
        {
            // Components are grouped by Category with groups sorted by key and, in the loop, by
            // Name; for A and C in category Pipe and B in Valve this gives [All: A,B,C], [Pipe:
            // A,C], [Valve: B].
            IGrouping<string, DendritComponent>[] groupedComponents = _dendritComponents.Values.GroupBy(c => c.Category).OrderBy(g => g.Key).ToArray();
            var categoryItems = new List<CategoryViewModel>();
            foreach (IGrouping<string, DendritComponent> group in groupedComponents)
            {
                DendritComponent[] components = group.OrderBy(c => c.Name).ToArray();
                categoryItems.Add(new CategoryViewModel(group.Key, components));
            }

            var allItems = new CategoryViewModel(Properties.Resources.FamilyMappingsDialog_All_Components, _dendritComponents.Values.OrderBy(c => c.Name).ToArray());

            // AvailableCategories must exist before the rows are created, because each
            // MappingRowViewModel receives it as a constructor argument.
            AvailableCategories = new[] { allItems }.Concat(
                categoryItems).ToArray();

            // Rows are ordered by FamilyType, then Id, so their order does not depend on the order
            // the families were passed in.
            RevitFamily[] familiesArray = _revitFamilies.OrderBy(f => f.FamilyType).ThenBy(f => f.Id).ToArray();
            // The mappings are materialized once because each family searches them again with
            // FirstOrDefault.
            CreateMappingItems(familiesArray, inputMappings as FamilyMapping[] ?? inputMappings.ToArray());
            // After an import this moves the selection back to the first row, or to null when
            // there are no families.
            SelectedMapping = MappingItems.FirstOrDefault();
        }

        private void OnExportFamilyMappings()
        {
            // Exports the rows as currently edited, whether or not Ok has accepted them.
            List<FamilyMapping> mappingItems = CreateFamilyMappingsFromMappingRowViewModels();
            var fm = new Services.FamilyMappings.Contract.FamilyMappings(mappingItems.ToArray());
            // The serializer is given each contract type of the object graph: the container, the
            // mapping, and both kinds of inner mapping.
            var objectSerializer = new ObjectSerializer(
                    typeof(Services.FamilyMappings.Contract.FamilyMappings),
                    typeof(Services.FamilyMappings.Contract.FamilyMapping),
                    typeof(ConnectionMapping),
                    typeof(Services.FamilyMappings.Contract.ParameterMapping)
            );

            // The XML is built before the save dialog opens, so it reflects the rows at the moment
            // the export command runs.
            var document = objectSerializer.SerializeObjectToXmlDocument(fm);

            var fileDialog = new SaveFileDialog
            {
                Title = "Family Mapping - Datei speichern",
                Filter = $"Family Mapping - Datei(*{ComponentsMappingExtension})|*{ComponentsMappingExtension}",
                DefaultExt = ComponentsMappingExtension,
                AddExtension = true,
                InitialDirectory = Path.GetDirectoryName(_importExportFileName) ?? string.Empty,
                FileName = Path.GetFileName(_importExportFileName)
            };

            // ShowDialog returns bool?, so comparing with true treats both false and null as a
            // cancel.
            if (fileDialog.ShowDialog() == true)
            {
                // The remembered path changes only when the user confirmed a file.
                _importExportFileName = fileDialog.FileName;
                document.Save(fileDialog.FileName);
            }
        }

        private void OnImportFamilyMappings()
        {
            var fileDialog = new OpenFileDialog
            {
                Title = "Family Mapping - Datei öffnen",
                Filter = $"Family Mapping - Datei(*{ComponentsMappingExtension})|*{ComponentsMappingExtension}",
                DefaultExt = ComponentsMappingExtension,
                Multiselect = false,
                InitialDirectory = Path.GetDirectoryName(_importExportFileName) ?? string.Empty,
                FileName = Path.GetFileName(_importExportFileName)
            };

            if (fileDialog.ShowDialog() == true)
            {
                // A chosen file that does not exist is ignored and the rows stay as they are.
                if (File.Exists(fileDialog.FileName))
                {
                    _importExportFileName = fileDialog.FileName;
                    // A null load result becomes an empty set, so every family gets a row with no
                    // component assigned.
                    Services.FamilyMappings.Contract.FamilyMapping[] mappings = FamilyMappingsSerializer.LoadFromFile(fileDialog.FileName) ?? Array.Empty<FamilyMapping>();
                    // Rows are rebuilt for the families passed to the constructor; mappings in the
                    // file for other family ids are not used.
                    CreateItems(mappings);
                    // Raised after the rows are rebuilt, so that the view rebinds to the new rows.
                    RequestRebind?.Invoke();
                }
            }
        }

        private List<Services.FamilyMappings.Contract.FamilyMapping> CreateFamilyMappingsFromMappingRowViewModels()
        {
            var mappingItems = new List<FamilyMapping>();
            foreach (MappingRowViewModel item in MappingItems)
            {
                // Connections without a family connection id are dropped, while a missing
                // component side is kept as a null component connection id.
                var connectionMappings = item.ConnectionMappings
                        .Where(c => !string.IsNullOrEmpty(c.FamilyConnection?.Id))
                        .Select(c => new ConnectionMapping(c.FamilyConnection.Id, c.ComponentConnection?.Id))
                        .ToArray();

                // A row whose parameter is the not-assigned item has a null RevitParameter and is
                // left out here.
                var parameterMappings = item.ParameterMappings
                        .Where(c => !string.IsNullOrEmpty(c.SelectedFamilyParameter?.RevitParameter))
                        .Select(c => new ParameterMapping(c.SelectedFamilyParameter.RevitParameter, c.ComponentParameter.Id))
                        .ToArray();

                var fm = new FamilyMapping(item.FamilyId, item.ComponentId, connectionMappings, parameterMappings);
                mappingItems.Add(fm);
            }

            return mappingItems;
        }

        private void CreateMappingItems(
                IEnumerable<RevitFamily> families,
                FamilyMapping[] inputMappings)
        {
            // After the first call the same list instance is cleared and refilled rather than
            // replaced.
            if (MappingItems == null)
            {
                MappingItems = new List<MappingRowViewModel>();
            }
            else
            {
                MappingItems.Clear();
            }

            foreach (RevitFamily family in families)
            {
                 MappingItems.Add(CreateFamilyToComponentMappingItem(family, inputMappings));
            }
        }

        private MappingRowViewModel CreateFamilyToComponentMappingItem(
                RevitFamily family,
                FamilyMapping[] inputMappings)
        {
            var familyId = family.Id;
            // Only the first mapping with a matching family id is used; later duplicates are
            // ignored.
            FamilyMapping mapping = inputMappings.FirstOrDefault(m => m.FamilyId == familyId);
            var hasMapping = mapping != null;

            DendritComponent dendritComponent = null;
            // If the component id is not in the dictionary, dendritComponent stays null, but the
            // row still keeps mapping.ComponentId as passed at the end of this method.
            if (hasMapping && !string.IsNullOrEmpty(mapping.ComponentId))
                _dendritComponents.TryGetValue(mapping.ComponentId, out dendritComponent);

            var connectionMappings = new List<ConnectionMappingItem>();

            foreach (RevitFamilyConnection connector in family.Connections)
            {
                connectionMappings.Add(CreateConnection(connector, hasMapping, mapping, dendritComponent));
            }

            // Called after every family connector has been added, so it works on the complete
            // family-side list.
            MappingRowViewModel.CheckAddMissingComponentConnections(dendritComponent, connectionMappings);

            var parameterMappings = new List<ParameterMappingItem>();

            var factory = new ComponentParameterObjectFactory();
            // Parameter items are only built when the mapping names a known component; otherwise
            // the row gets an empty parameter list.
            if (hasMapping && dendritComponent != null)
            {
                IEnumerable<ComponentParameterInfo> availableParameters = factory.TryGetComponentParameterInfos(dendritComponent.Id);
                foreach (ComponentParameterInfo parameterInfo in availableParameters)
                {
                    // Stored parameter mappings are matched by ComponentPropertyId against the
                    // parameter info's Name; with no match parameterId is null and the item is
                    // created without a selected family parameter.
                    ParameterMapping pm = mapping.ParameterMappings.FirstOrDefault(pm => pm.ComponentPropertyId == parameterInfo.Name);
                    string parameterId = pm?.FamilyParameterId;
                    string unit = parameterInfo.Unit;
                    ParameterMappingItem parameterItem = ParameterMappingItemFactory.CreateParameterMappingItem(parameterId,  
                                                                    parameterInfo, 
                                                                    family.Parameters, 
                                                                    unit);
                    parameterMappings.Add(parameterItem);
                }
            }

            // A row without any input mapping gets a null component id, which OnOk later counts as
            // not mapped.
            return new MappingRowViewModel(family, hasMapping ? mapping.ComponentId : null, connectionMappings.ToArray(), parameterMappings.ToArray(), _trade, AvailableCategories);
        }

        /// <summary>
        /// The family side is always filled from the connector; the component side is only set when
        /// the mapping has a non-empty component connection id for this connector.
        /// </summary>
        private static ConnectionMappingItem CreateConnection(RevitFamilyConnection connector, 
                                                        bool hasMapping, 
                                                        FamilyMapping mapping, 
                                                        DendritComponent dendritComponent)
        {
            var familyConnectionId = connector.Id;
            var familyConnection = new FamilyConnectionItem(familyConnectionId, connector.AssignedFlowDirection, connector.Medium);

            ComponentConnectionItem componentConnection = null;
            if (hasMapping)
            {
                ConnectionMapping cm = mapping.ConnectionMappings.FirstOrDefault(cm => cm.FamilyConnectionId == familyConnectionId);

                if (!string.IsNullOrEmpty(cm?.ComponentConnectionId))
                {
                    var dendritConnectionId = cm.ComponentConnectionId;
                    string[] connectionLayers = Array.Empty<string>();
                    string connectionDirection = null;
                    string connectionName = null;

                    if (dendritComponent != null && !string.IsNullOrEmpty(dendritConnectionId))
                    {
                        // Direction, layers and name come from the component connection with the
                        // same id; when none matches, the item keeps the id with empty layers and
                        // a null direction and name.
                        DendritComponentConnection dcc = dendritComponent.Connections.FirstOrDefault(c => c.Id == dendritConnectionId);
                        if (dcc != null)
                        {
                            connectionLayers = dcc.Layers;
                            connectionDirection = dcc.Direction;
                            connectionName = dcc.Name;
                        }
                    }

                    componentConnection = new ComponentConnectionItem(dendritConnectionId, connectionDirection, connectionLayers, connectionName);
                }
            }

            return new ConnectionMappingItem(familyConnection, componentConnection);
        }

        /// <summary>
        /// The connection check runs only when every row has a component, so at most one warning is
        /// shown per call.
        /// </summary>
        public bool OnOk()
        {
            MappingRowViewModel[] incompleteComponentMappings = MappingItems.Where(i => string.IsNullOrEmpty(i.ComponentId)).ToArray();
            if (incompleteComponentMappings.Any())
            {
                MessageBoxResult result = MessageBox.Show(
                        string.Format(Properties.Resources.FamilyMappingsOnOkMeldungNichtGemappteFamilien, incompleteComponentMappings.Length) + "\n\n" + Properties.Resources.FamilyMappingsOnOkMeldungÄnderungenTrotzdemÜbernehmen,
                        Properties.Resources.WarnungsMeldungTitel,
                        MessageBoxButton.YesNoCancel,
                        MessageBoxImage.Warning);

                // Yes goes on to build the output; No returns true, so the dialog closes without
                // OutputMappings being set here; Cancel returns false and the dialog stays open.
                if (result != MessageBoxResult.Yes)
                {
                    return result != MessageBoxResult.Cancel;
                }
            }
            else
            {
                MappingRowViewModel[] mappingRowsWithIncompleteMappingsOfConnections = GetIncompleteMappedFamilies().ToArray();
                if (mappingRowsWithIncompleteMappingsOfConnections.Any())
                {
                    var unmappedMessages = new List<string>();
                    var counter = 1;
                    foreach (MappingRowViewModel row in mappingRowsWithIncompleteMappingsOfConnections)
                    {
                        // Each entry reads like "2/3: " followed by the row's ToString text.
                        unmappedMessages.Add($"{counter}/{mappingRowsWithIncompleteMappingsOfConnections.Length}: {row}\n");
                        counter++;
                    }

                    MessageBoxResult result = MessageBox.Show(
                            string.Format(Properties.Resources.FamilyMappingsOnOkMeldungKomponentenNichtVollständigGemappt, mappingRowsWithIncompleteMappingsOfConnections.Length) + "\n\n" +
                            string.Join("\n", unmappedMessages) + "\n\n" +
                            Properties.Resources.FamilyMappingsOnOkMeldungÄnderungenTrotzdemÜbernehmen,
                        Properties.Resources.WarnungsMeldungTitel,
                        MessageBoxButton.YesNoCancel,
                        MessageBoxImage.Warning);

                    if (result != MessageBoxResult.Yes)
                    {
                        return result != MessageBoxResult.Cancel;
                    }
                }
            }

            // Same projection as the export, so rows without a component are stored with a null
            // ComponentId when the user answered Yes.
            var ret = new List<FamilyMapping>();
            foreach (MappingRowViewModel item in MappingItems)
            {
                ConnectionMapping[] connectionMappings = item.ConnectionMappings
                        .Where(c => !string.IsNullOrEmpty(c.FamilyConnection?.Id))
                        .Select(c => new ConnectionMapping(c.FamilyConnection.Id, c.ComponentConnection?.Id))
                        .ToArray();

                ParameterMapping[] parameterMappings = item.ParameterMappings
                        .Where(c => !string.IsNullOrEmpty(c.SelectedFamilyParameter?.RevitParameter))
                        .Select(c => new ParameterMapping(c.SelectedFamilyParameter.RevitParameter, c.ComponentParameter.Id))
                        .ToArray();

                var fm = new FamilyMapping(item.FamilyId, item.ComponentId, connectionMappings, parameterMappings);
                ret.Add(fm);
            }

            OutputMappings = ret;
            return true;
        }

        private IEnumerable<MappingRowViewModel> GetIncompleteMappedFamilies()
        {
            var ret = new List<MappingRowViewModel>();
            foreach (MappingRowViewModel mappingRow in MappingItems)
            {
                // Each row decides for itself, for the dialog's trade, whether its component
                // connections are all mapped.
                if(!mappingRow.AreAllComponentConnectionsMapped(_trade))
                    ret.Add(mappingRow);
            }

            return ret;
        }

        protected override void Ok()
        {
            // Providing a specialized version of this method is only necessary 
            // if for example some checks must be done before actually closing the 
            // dialog. If the checks are passed the base.Ok() should be called.
            if (!OnOk())
                return;
            // Reached only when OnOk returned true.
            base.Ok();
        }
    }
}
