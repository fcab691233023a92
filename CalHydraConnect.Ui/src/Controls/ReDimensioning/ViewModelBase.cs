/*
 * Base for view models that raise PropertyChanged, naming the calling member as the changed
 * property by default.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace CalHydraConnect.Ui.Controls.ReDimensioning;

public class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
