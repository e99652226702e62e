/*
 * A dialog for editing an access list. It copies the caller's entries into an observable
 * collection that the list binds to. A two-choice selector switches between allowing any
 * authenticated user and restricting access to the listed users and groups. The restricted choice
 * is preselected when entries were passed in. New entries come from the service validating a typed
 * name, added by button or Enter, and are removed with Delete or a context menu. Confirming with
 * the allow-all choice empties AccessEntries.
 */
using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.App.Services;
using PelroLor.Downloader.ServiceDefinitions;
using Grpc.Core;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace PelroLor.Downloader.App.UserControls;

public sealed partial class AclDialog : ContentDialog
{
    private ServiceClient serviceClient;
    public string DisplayTitle { get; private set; }

    /// <summary>
    /// The keys are what SelectedValue yields. The constructor's SelectedIndex choice assumes false
    /// (allow all) is shown first and true (restrict) second.
    /// </summary>
    public Dictionary<bool, string> IsAccessRestrictedList { get; } = new Dictionary<bool, string> { { false, "Allow access to any authenticated user" }, { true, "Restrict to the users and groups below" } };

    public ObservableCollection<AccessEntry> AccessEntries { get; private set; } = new ObservableCollection<AccessEntry>();

    public AclDialog(string title, IEnumerable<AccessEntry> accessEntries, ServiceClient serviceClient)
    {
        DisplayTitle = $"Edit access control: {title}";
        foreach (var e in accessEntries)
            AccessEntries.Add(e);

        this.serviceClient = serviceClient;
        this.InitializeComponent();
        // This must follow InitializeComponent, since the control exists only then. A nonempty
        // initial list selects restrict, and the resulting SelectionChanged enables or disables
        // the add and list controls.
        IsAccessRestrictedControl.SelectedIndex = AccessEntries.Count > 0 ? 1 : 0;
    }

    private void AddPrincipal_Click(object sender, RoutedEventArgs e)
    {
        // This is fire-and-forget because AddPrincipalAsync is async void and handles its own
        // errors.
        AddPrincipalAsync();
    }

    private void AddPrincipalName_PreviewKeyUp(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == Windows.System.VirtualKey.Enter)
        {
            AddPrincipalAsync();
            // Marks Enter as consumed so it is not routed further.
            e.Handled = true;
        }
    }

    /// <summary>
    /// The service resolves the typed name to an entry; a name it cannot resolve is reported and
    /// stays in the box.
    /// </summary>
    private async void AddPrincipalAsync()
    {
        try
        {
            // If validation throws, the await throws before the text is cleared, so the typed name
            // stays for correction.
            AccessEntries.Add(await serviceClient.ValidatePrincipalAsync(AddPrincipalName.Text));
            AddPrincipalName.Text = string.Empty;
        }
        catch (RpcException ex)
        {
            // Service failures show the gRPC status detail, and any other exception shows its
            // message.
            await NotificationHelper.ShowMessageAsync(ex.Status.Detail);
        }
        catch (Exception ex)
        {
            await NotificationHelper.ShowMessageAsync(ex.Message);
        }
    }

    private void AccessListControl_PreviewKeyUp(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == Windows.System.VirtualKey.Delete)
        {
            if (AccessListControl.SelectedItem is AccessEntry accessEntry)
            {
                // Only the selected entry is removed. With no selection, the key is left
                // unhandled.
                AccessEntries.Remove(accessEntry);
                e.Handled = true;
            }
        }
    }

    private void DeleteMenuItem_Click(object sender, RoutedEventArgs e)
    {
        // The clicked menu item's DataContext is the row's entry. Any other source is ignored.
        if ((e.OriginalSource as FrameworkElement)?.DataContext is AccessEntry accessEntry)
            AccessEntries.Remove(accessEntry);
    }

    private void IsAccessRestrictedControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        var selectedValue = IsAccessRestrictedControl.SelectedValue;
        // The pattern check skips the case where no bool is selected, such as a null
        // SelectedValue.
        if (selectedValue is bool)
        {
            var isRestricted = (bool)selectedValue;
            AddPrincipalName.IsEnabled = isRestricted;
            AddPrincipal.IsEnabled = isRestricted;
            AccessListControl.IsEnabled = isRestricted;
        }
    }

    private void AclDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        var selectedValue = IsAccessRestrictedControl.SelectedValue;
        if (selectedValue is bool)
        {
            var isRestricted = (bool)selectedValue;
            if (isRestricted.Equals(false))
            {
                // Entries added while restricted are discarded when allow-all is confirmed.
                AccessEntries.Clear();
            }
        }
    }
}
