/*
 * Shows the predefined families of the active trade as a tree, and turns a drag on a leaf node
 * into an event that carries the node and its full file path. UpdatePredefinedFamilies loads the
 * tree through FamilyTreeLoader, wraps it in FamilyTreeViewModel nodes that wrap their children
 * recursively and keep a parent link, and assigns FamilyTreeViewModels, which raises
 * PropertyChanged for binding. The mouse-down handler records where the press happened. The
 * mouse-move handler measures from that point and, once past a threshold, hit-tests for the node
 * under the pointer. _activeTrade is set by UpdatePredefinedFamilies and is used to resolve the
 * full file name, so a drag before the first update resolves against CalHydraTrade.Undefined.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CalHydraConnect.Services.PredefinedFamilies;
using Dendrit.Api.CalHydra;

namespace CalHydraConnect.Ui.Controls.PredefinedFamilies;

public class DragDropData
{
    public DragDropData(FamilyTree familyTree, string fullRfaFileName)
    {
        FamilyTree = familyTree;
        FullRfaFileName = fullRfaFileName;
    }

    public FamilyTree FamilyTree { get; }
    public string FullRfaFileName { get; }
}

public class FamilyTreeViewModel
{
    public FamilyTreeViewModel(FamilyTree familyTree, FamilyTreeViewModel? parent)
    {
        FamilyTree = familyTree;
        Parent = parent;
        // Children are wrapped recursively with this node as their parent; a null TreeItem becomes
        // an empty array, so bindings never get null.
        TreeItem = familyTree.TreeItem?.Select(c => new FamilyTreeViewModel(c, this)).ToArray() ??
                   Array.Empty<FamilyTreeViewModel>();
    }

    public FamilyTree FamilyTree { get; }
    public FamilyTreeViewModel? Parent { get; }
    public string Name => FamilyTree.Name;
    public string RfaFile => FamilyTree.RfaFile;

    public FamilyTreeViewModel[] TreeItem { get; }

    /// <summary>
    /// Nodes without an RFA file show the folder image and nodes with one show the record image.
    /// </summary>
    private string ImageName => string.IsNullOrEmpty(RfaFile) ? "folder.png" : "RecordDefault.png";

    /// <summary>
    /// Each read creates a new BitmapImage from a relative pack URI into the CalHydraConnect.Ui
    /// assembly's Images folder.
    /// </summary>
    public System.Windows.Media.ImageSource ImageSource =>
        new System.Windows.Media.Imaging.BitmapImage(
            new Uri("/CalHydraConnect.Ui;component/Images/" + ImageName, UriKind.Relative));
}

/// <summary>
/// Interaction logic for PredefinedFamiliesCtrl.xaml
/// </summary>
public partial class PredefinedFamiliesCtrl : INotifyPropertyChanged
{
    /// <summary>
    /// Starts with one node that wraps an empty FamilyTree, so the tree has a single entry before
    /// UpdatePredefinedFamilies is first called.
    /// </summary>
    private IEnumerable<FamilyTreeViewModel> _familyTreeViewModels =
    [
        new FamilyTreeViewModel(new FamilyTree(), null)
    ];

    private CalHydraTrade _activeTrade = CalHydraTrade.Undefined;
    /// <summary>
    /// Position of the last left press relative to FamilyTreeControl; the mouse-move handler
    /// measures drag distance from it.
    /// </summary>
    private Point _lastMouseDown;

    public PredefinedFamiliesCtrl()
    {
        TelerikInitializer.LoadTelerikLibrariesWorkaround();
        InitializeComponent();
    }

    public IEnumerable<FamilyTreeViewModel> FamilyTreeViewModels
    {
        get => _familyTreeViewModels;
        set => SetField(ref _familyTreeViewModels, value);
    }

    public event EventHandler<DragDropData>? BeginDragFamilyTreeItem;

    public void UpdatePredefinedFamilies(CalHydraTrade activeTrade)
    {
        _activeTrade = activeTrade;
        var familyTree = FamilyTreeLoader.ReadFamilyTree(activeTrade);

        // An unnamed root counts as a container, so its children become the top-level nodes, or
        // there are none if TreeItem is null. A named root is shown as the only top node. Each
        // call builds a new array, so SetField always sees a new reference and raises
        // PropertyChanged.
        FamilyTreeViewModels = string.IsNullOrEmpty(familyTree.Name)
            ? (familyTree.TreeItem ?? []).Select(ti => new FamilyTreeViewModel(ti, null)).ToArray()
            : [new FamilyTreeViewModel(familyTree, null)];
    }

    private void FamilyTreeControl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
            _lastMouseDown = e.GetPosition(FamilyTreeControl);
    }

    private void FamilyTreeControl_OnMouseMove(object sender, MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            var currentPosition = e.GetPosition(FamilyTreeControl);

            // A drag starts only after the pointer has moved more than 10 units on either axis.
            // For example, a press at (5,5) and a move to (16,5) starts one, but a move to (15,5)
            // does not.
            if (Math.Abs(currentPosition.X - _lastMouseDown.X) > 10.0 ||
                Math.Abs(currentPosition.Y - _lastMouseDown.Y) > 10.0)
            {
                // Only a TextBlock bound to a node that has an RFA file starts a drag; folders and
                // other elements under the pointer are ignored.
                if (FamilyTreeControl.InputHitTest(e.GetPosition(FamilyTreeControl)) is not TextBlock textBlock)
                    return;

                if (textBlock.DataContext is not FamilyTreeViewModel viewModel)
                    return;

                if (string.IsNullOrEmpty(viewModel.RfaFile))
                    return;

                // The full file name is resolved only when a handler is attached.
                if (BeginDragFamilyTreeItem != null)
                {
                    var fullRfaFileName =
                        FamilyTreeLoader.GetFullRfaFileName(_activeTrade, viewModel.FamilyTree.RfaFile);
                    BeginDragFamilyTreeItem?.Invoke(this, new DragDropData(viewModel.FamilyTree, fullRfaFileName));
                }
            }
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }
}
