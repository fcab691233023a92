/*
 * Wraps a SectionComparingItem for the redimensioning grid. It passes the section data through,
 * adds an IsSelected flag that raises PropertyChanged only on a real change, and derives
 * StatusColor by comparing the two Nennweite values. ReDimensioningCtrl's filter and selection
 * sync read both IsSelected and StatusColor.
 */
using System.Collections.Generic;
using CalHydraConnect.Services.Dimensioning;

namespace CalHydraConnect.Ui.Controls.ReDimensioning;

public class RedimItemViewModel : ViewModelBase
{
    private readonly SectionComparingItem _sectionComparingItem;
    private bool _isSelected;

    public RedimItemViewModel(SectionComparingItem sectionComparingItem)
    {
        _sectionComparingItem = sectionComparingItem;
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (value == _isSelected) return;
            _isSelected = value;
            OnPropertyChanged();
        }
    }

    public string SectionId => _sectionComparingItem.SectionId;
    public int SectionNumber => _sectionComparingItem.SectionNumber;
    public int? CalhydraNennweite => _sectionComparingItem.CalhydraNennweite;
    public int? RevitNennweite => _sectionComparingItem.RevitNennweite;
    public HashSet<long> ElementIds => _sectionComparingItem.ElementIds;

    /// <summary>
    /// A missing CalHydra value gives Red. Otherwise a missing Revit value gives Varia, and a
    /// larger Revit value gives Green, a smaller one Red, and an equal one Equal. For example,
    /// Revit 50 against CalHydra 40 gives Green.
    /// </summary>
    public StatusColor StatusColor
    {
        get
        {
            if (CalhydraNennweite == null)
                return StatusColor.Red;

            if (RevitNennweite == null)
                return StatusColor.Varia;

            if (RevitNennweite.Value > CalhydraNennweite.Value)
                return StatusColor.Green;

            if (RevitNennweite.Value < CalhydraNennweite.Value)
                return StatusColor.Red;

            return StatusColor.Equal;
        }
    }
}
