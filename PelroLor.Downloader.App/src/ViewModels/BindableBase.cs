using System.ComponentModel;
using System.Runtime.CompilerServices;

using Microsoft.UI.Dispatching;

namespace PelroLor.Downloader.App.ViewModels;

/// <summary>
///     Enables the View to be refreshed when the underlying data is changed.
/// </summary>
public abstract class BindableBase : INotifyPropertyChanged
{
    /// <inheritdoc />
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    ///     Notifies the View that the specified property was changed.
    /// </summary>
    /// <param name="propertyName">The name of the property that was changed.</param>
    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        // Casting to App assumes the running application is this project's App type, or it throws.
        var app = (App)Microsoft.UI.Xaml.Application.Current;
        // The event is raised through the app dispatcher so bound controls update on the UI thread
        // even when a setter runs on a worker thread.
        app.Dispatch(() => { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); });
    }

    /// <summary>
    ///     Notifies the View that the specified property was changed only if the value is different than the existing one.
    /// </summary>
    /// <typeparam name="T">The type of the property that was changed.</typeparam>
    /// <param name="storage">The backing store for the property.</param>
    /// <param name="value">The new value to be set.</param>
    /// <param name="propertyName">The name of the property that was changed.</param>
    /// <returns>True if the value was different, false otherwise.</returns>
    protected bool Set<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
    {
        // Equality uses object.Equals, so two equal strings or a null replacing null raise no
        // notification.
        if (Equals(storage, value))
            return false;

        storage = value;
        // The backing field is written before notifying so handlers read the new value.
        OnPropertyChanged(propertyName);
        return true;
    }
}
