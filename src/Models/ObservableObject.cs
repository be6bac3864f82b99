/*
 * Base for bindable models: Set writes a field only when the default equality comparer sees a
 * different value, then raises PropertyChanged with the calling property's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Lorvavo.Models;

public abstract class ObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

    protected bool Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(name);
        return true;
    }
}
