/*
 * One row of the family mapping dialog: a Revit family, the category and component chosen for it,
 * and its connection and parameter mappings. Choosing a category clears the component. Choosing a
 * component remaps connections through ConnectionsMapper, rebuilds parameter mappings from the
 * component's parameter infos, refreshes both child control view models and re-raises Status. The
 * child view models keep a reference to this row and read its lists, so the lists are changed in
 * place rather than replaced. Status reports whether a component is chosen and whether every
 * trade-relevant component connection has a family connection.
 */
using Dendrit.Api.CalHydra;
using Dendrit.Api.ComponentParameter;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using CalHydraConnect.Services.Contracts.Components.Dendrit;
using CalHydraConnect.Services.Contracts.Components.Revit;
using CalHydraConnect.Services.Extensions;
using Dendrit.Common.Utilities.Attributes;
using CalHydraConnect.Services.ConnectionMappings;

namespace CalHydraConnect.Ui.FamilyMappingsDialog.ViewModels;

public class MappingRowViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// The trade decides which component connections count toward Status, through its layer
    /// support.
    /// </summary>
    private readonly CalHydraTrade _trade;
    private readonly CategoryViewModel[] _availableCategories;
    private CategoryViewModel _selectedCategory;
    private DendritComponent _selectedComponent;
    private readonly ComponentParameterObjectFactory _componentParameterObjectFactory;

    public ConnectionMappingControlViewModel ConnectionMappingControlViewModel { get; }
    public ParameterMappingControlViewModel ParameterMappingControlViewModel { get; }

    public string? ComponentCategory => SelectedCategory?.Name;

    public CategoryViewModel SelectedCategory
    {
        get => _selectedCategory;
        set
        {
            if (Equals(value, _selectedCategory)) return;
            _selectedCategory = value;
            OnPropertyChanged();
            // Going through the setter also clears the component side of every connection row,
            // empties the parameter mappings and raises Status.
            SelectedComponent = null;
        }
    }

    /// <summary>
    /// Recomputed on each read from all categories. Distinct runs after sorting and drops
    /// components listed in more than one category, using the component type's default equality.
    /// </summary>
    public IEnumerable<DendritComponent> AvailableComponents
        => _availableCategories.SelectMany(cat => cat.Components)
            .OrderBy(com => com.Category)
            .ThenBy(com => com.Name)
            .Distinct()
            .ToList();

    public DendritComponent SelectedComponent
    {
        get => _selectedComponent;
        set
        {
            if (Equals(value, _selectedComponent)) return;
            _selectedComponent = value;
            OnPropertyChanged();
            // Order matters. UpdateConnections rebuilds ParameterMappings before UpdateParameters
            // tells the parameter control to re-read them, and Status is raised last so it sees
            // the new connections.
            UpdateConnections();
            UpdateParameters();
            OnPropertyChanged(nameof(Status));
        }
    }

    public string? ComponentId => SelectedComponent?.Id;
    public string? ComponentName => SelectedComponent?.Name;
    public List<ConnectionMappingItem> ConnectionMappings { get; }
    public List<ParameterMappingItem> ParameterMappings { get; }
    public RevitFamily Family { get; }
    public string FamilyId { get; }
    public string FamilyType { get; }

    public bool IsFamilyMappedToComponent => !string.IsNullOrEmpty(ComponentId);

    public string Status
    {
        get
        {
            if (SelectedComponent == null)
            {
                return MappingStatus.ZuweisungFehlt.GetDisplayValue();
            }

            // Example: a component is chosen and two rows have component connections on supported
            // layers, but one of them lacks a family connection; the result is the
            // AnschlusszuweisungFehlt display value.
            if (AreAllComponentConnectionsMapped(_trade))
            {
                return MappingStatus.Ok.GetDisplayValue();
            }

            return MappingStatus.AnschlusszuweisungFehlt.GetDisplayValue();
        }
    }

    public MappingRowViewModel(RevitFamily family, string? componentId, ConnectionMappingItem[] connections, ParameterMappingItem[] parameters,
        CalHydraTrade trade, CategoryViewModel[] availableCategories)
    {
        _trade = trade;
        _availableCategories = availableCategories;
        Family = family;
        FamilyId = family.Id;
        FamilyType = family.FamilyType;
        // The arrays are copied into lists because later updates call Clear and AddRange on these
        // lists and must not change the caller's arrays.
        ConnectionMappings = new List<ConnectionMappingItem>(connections);
        ParameterMappings = new List<ParameterMappingItem>(parameters);

        // Select highest available category
        if (componentId == null)
        {
            // availableCategories must not be empty; First throws otherwise.
            _selectedCategory = availableCategories.First();
        }
        else
        {
            // If a component mapping is present but not valid, default to highest possible category because UI is expecting a selection
            _selectedCategory = availableCategories
                                    .Skip(1)
                                    .FirstOrDefault(c => c.Components.Any(i => i.Id == componentId))
                                ?? availableCategories.First();
        }

        // The backing field is set directly, so no remapping runs here. Through the setter,
        // UpdateConnections would need the child view models and the parameter factory, which are
        // not created yet. The search covers every category, and an unknown id leaves the
        // component null.
        _selectedComponent = AvailableComponents.FirstOrDefault(c => c.Id == componentId);

        // The children are created after both lists are filled, because they read the lists
        // through this row.
        ConnectionMappingControlViewModel = new ConnectionMappingControlViewModel(this, _trade);
        ParameterMappingControlViewModel = new ParameterMappingControlViewModel(this);

        _componentParameterObjectFactory = new ComponentParameterObjectFactory();
    }

    private void UpdateConnections()
    {
        var component = SelectedComponent;
        // Family connections that have an id are captured before the lists are rebuilt, because
        // the mapper takes them as input and CheckAddMissingFamilyConnections needs them
        // afterwards.
        var previousFamilyConnections = ConnectionMappings.Where(c => !string.IsNullOrEmpty(c.FamilyConnection?.Id))
            .Select(c => new RevitFamilyConnection(c.FamilyConnection!.Id, c.FamilyConnection.AssignedFlowDirection, c.FamilyConnection.Medium))
            .ToArray();

        if (component != null)
        {
            var input = new ConnectionMappingInput(previousFamilyConnections, component.Id);
            // One input is passed, so First takes its single result. Each entry's key is matched
            // against a family connection id, and its value is the component connection id.
            var mappingResult = ConnectionsMapper.Instance.TryMapConnections(new[] { input }).First();
            var mappedConnections = mappingResult
                .Select(kv => new ConnectionMappingItem(
                    ConnectionMappings.First(c => !string.IsNullOrEmpty(c.FamilyConnection?.Id) && c.FamilyConnection.Id == kv.Key).FamilyConnection!,
                    ConvertToComponentConnectionItem(component, kv.Value))
                )
                .ToList();

            // Example: family connections F1 and F2, component connections C1, C2 and C3, and a
            // mapper result of only F1 to C2. The rows become F1–C2, F2–none, none–C1 and none–C3.
            CheckAddMissingFamilyConnections(previousFamilyConnections, mappedConnections);
            CheckAddMissingComponentConnections(component, mappedConnections);

            // Clear and AddRange keep the same list instance that the connection control reads
            // through this row.
            ConnectionMappings.Clear();
            ConnectionMappings.AddRange(mappedConnections);

            UpdateParameterMappings(component);
        }
        else
        {
            // Without a component, every row keeps its family side and loses its component side,
            // and no parameter mappings remain.
            foreach (var connection in ConnectionMappings)
            {
                connection.ComponentConnection = null;
            }
            ParameterMappings.Clear();
        }
        // The connection control is refreshed in both branches, after the list is final.
        ConnectionMappingControlViewModel.UpdateConnections();
    }

    private void UpdateParameterMappings(DendritComponent component)
    {
        ParameterMappings.Clear();
        var componentParameterInfos = _componentParameterObjectFactory.TryGetComponentParameterInfos(component.Id);
        foreach (var componentParameterInfo in componentParameterInfos)
        {
            var talrovelUnit = componentParameterInfo.Unit;
            // A null family parameter id is passed, so no earlier family parameter choice is
            // carried into the rebuilt items.
            var mappingItem = ParameterMappingItemFactory.CreateParameterMappingItem(null, componentParameterInfo, Family.Parameters, talrovelUnit);
            ParameterMappings.Add(mappingItem);
        }
    }

    private void UpdateParameters()
    {
        ParameterMappingControlViewModel.UpdateParameters();
    }

    private void CheckAddMissingFamilyConnections(RevitFamilyConnection[] allConnections, List<ConnectionMappingItem> connections)
    {
        foreach (var revitFamilyConnection in allConnections)
        {
            // Each family connection missing from the mapped rows is added once, with no component
            // side.
            if (connections.All(c => c.FamilyConnection?.Id != revitFamilyConnection.Id))
                connections.Add(new ConnectionMappingItem(new FamilyConnectionItem(revitFamilyConnection.Id, revitFamilyConnection.AssignedFlowDirection, revitFamilyConnection.Medium), null));
        }
    }

    /// <summary>
    /// Adds a row with no family side for each component connection not already present. A null
    /// component adds nothing.
    /// </summary>
    public static void CheckAddMissingComponentConnections(DendritComponent? talrovelComponent, List<ConnectionMappingItem> connections)
    {
        if (talrovelComponent == null) return;

        foreach (var componentConnection in talrovelComponent.Connections)
        {
            if (connections.All(c => c.ComponentConnection?.Id != componentConnection.Id))
                connections.Add(new ConnectionMappingItem(familyConnection: null,
                    componentConnection: new ComponentConnectionItem(componentConnection.Id, componentConnection.Direction, componentConnection.Layers, componentConnection.Name)));
        }
    }

    private ComponentConnectionItem? ConvertToComponentConnectionItem(DendritComponent? talrovelComponent, string? connectionId)
    {
        if (talrovelComponent == null || string.IsNullOrEmpty(connectionId)) return null;
        // First throws if the id is not among the component's connections.
        var componentConnection = talrovelComponent.Connections.First(c => c.Id == connectionId);
        return new ComponentConnectionItem(componentConnection.Id, componentConnection.Direction, componentConnection.Layers, componentConnection.Name);
    }

    public bool AreAllComponentConnectionsMapped(CalHydraTrade trade)
    {
        if (!IsFamilyMappedToComponent)
        {
            return false;
        }

        // Only rows with a component connection id and at least one layer the trade supports are
        // checked. If there are no such rows, All is true, so a mapped component with no relevant
        // connections counts as fully mapped.
        var connectionMappingItems = ConnectionMappings
            .Where(c => !string.IsNullOrEmpty(c.ComponentConnection?.Id) && trade.IsAnyLayerSupported(c.ComponentConnection.Layers)).ToArray();
        if (connectionMappingItems.All(c => !string.IsNullOrEmpty(c.FamilyConnection?.Id)))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Edits to individual connection items do not pass through any setter here, so this call is
    /// how Status is refreshed after such an edit.
    /// </summary>
    public void RaiseConnectionMappingChanged()
    {
        OnPropertyChanged(nameof(Status));
    }

    public override string ToString()
    {
        var connectionsString = string.Join("\n", ConnectionMappings.Select(c => c.ToString()));
        // The text is empty unless both a category and a component id are present.
        if (ComponentCategory != null && ComponentId != null)
            return $"'{FamilyType}/{FamilyId}' => '{ComponentCategory}/{ComponentName}' ({ComponentId})." +
                   $"\n{connectionsString}";
        return string.Empty;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
