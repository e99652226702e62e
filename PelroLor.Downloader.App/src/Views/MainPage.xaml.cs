/*
 * Hosts a navigation view whose frame shows a start page, a settings page or the page of one
 * connection. The constructor gets the view model from the app, shows the start page and listens
 * for sign-in, connection deletion and notifications. A sign-in adds or updates the connection and
 * opens it. Deleting the shown connection returns to the start page. A notification becomes a
 * toast unless the app is active and already showing that connection. Unloading disposes the view
 * model.
 */
using System;
using System.Linq;
using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.App.ViewModels;
using PelroLor.Downloader.ServiceDefinitions;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace PelroLor.Downloader.App.Views
{
  public sealed partial class MainPage : Page
  {
    public MainViewModel ViewModel { get; }

    public MainPage()
    {
      InitializeComponent();
      ViewModel = (App.Current as App).GetServiceOrCreateInstance<MainViewModel>();
      AppFrame.Content = new StartPage();

      authControl.ViewModel.Authenticated += NewConnection_Authenticated;
      ViewModel.ConnectionDeleting += ViewModel_ConnectionDeleting;
      ViewModel.NotificationReceived += ViewModel_NotificationReceived;

      Unloaded += MainPage_Unloaded;
    }

    public void NavigateToConnection(string connectionId)
    {
      // Only ids present in the view model's list can be opened, so an unknown id throws before
      // the frame changes.
      if (!ViewModel.Connections.Any(c => c.ConnectionId.Equals(connectionId)))
        throw new ArgumentException($"Connection with Id '{connectionId}' is not present", nameof(connectionId));

      // If that connection is already shown, the page is kept rather than rebuilt.
      if (AppFrame.Content is ConnectionPage && (AppFrame.Content as ConnectionPage).ViewModel.ConnectionId.Equals(connectionId))
        return;

      var navItem = ViewModel.Connections.Where(c => c.ConnectionId.Equals(connectionId)).FirstOrDefault();
      AppFrame.Content = new ConnectionPage(navItem);
      // Setting the selection keeps the highlighted menu item in step when navigation comes from
      // code rather than a click.
      NavView.SelectedItem = navItem;
    }

    private void NewConnection_Authenticated(object sender, Connection connection)
    {
      var connectionModel = ViewModel.AddOrUpdateConnection(connection);
      NavigateToConnection(connectionModel.ConnectionId);

      // The page put in the frame raises Loaded once it is shown, so a first-time folder prompt
      // can follow the sign-in.
      ((FrameworkElement)AppFrame.Content).Loaded += Connection_FirstTimeLoad;
    }

    private async void Connection_FirstTimeLoad(object sender, RoutedEventArgs e)
    {
      // Detach first so the folder prompt runs only for this one navigation; later Loaded events
      // of the page must not ask again.
      ((FrameworkElement)sender).Loaded -= Connection_FirstTimeLoad;

      if (AppFrame.Content is ConnectionPage page)
      {
        // The prompt appears only when no download path is stored yet.
        if (!page.ViewModel.IsDownloadPathSet)
        {
          await page.PickDownloadPathAsync();
        }
      }
    }

    private void NavigationView_ItemInvoked(NavigationView sender, NavigationViewItemInvokedEventArgs args)
    {
      if (args.IsSettingsInvoked)
      {
        AppFrame.Content = new SettingsPage();
        return;
      }

      if (args.InvokedItemContainer is null) return;

      // The container's Name is used as the connection id, so it must match an id in the list or
      // the call throws.
      NavigateToConnection(args.InvokedItemContainer.Name);
    }

    private void ViewModel_ConnectionDeleting(object sender, ConnectionViewModel connection)
    {
      // Only the deletion of the connection on screen replaces the page; other deletions leave the
      // frame alone.
      if (AppFrame.Content is ConnectionPage && (AppFrame.Content as ConnectionPage).ViewModel.ConnectionId.Equals(connection.ConnectionId))
      {
        AppFrame.Content = new StartPage();
      }
    }

    private void ViewModel_NotificationReceived(object sender, Notification notification)
    {
      // The toast is skipped only when all three hold: the app is active, a connection page is
      // shown, and its id equals the notification's.
      if ((App.Current as App).IsActive && AppFrame.Content is ConnectionPage && (AppFrame.Content as ConnectionPage).ViewModel.ConnectionId.Equals(notification.Connectionid))
        return;

      NotificationHelper.SendToast(notification.Subject, notification.Message, notification.Connectionid);
    }

    private void DisconnectService_Click(object sender, RoutedEventArgs e)
    {
      (Application.Current as App).DisconnectService();
    }

    private void MainPage_Unloaded(object sender, RoutedEventArgs e)
    {
      ViewModel.Dispose();
    }
  }
}
