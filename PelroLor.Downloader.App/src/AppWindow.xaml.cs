/*
 * Main window that swaps its frame between a service page and a main page, records whether it is
 * activated, and sets a small window icon through Win32. TryLoadConnection does nothing unless the
 * main page is currently shown, and it reports navigation errors as a message instead of throwing.
 */
using PelroLor.Downloader.App.Helpers;
using PelroLor.Downloader.App.Services;
using PelroLor.Downloader.App.Views;

using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;

using PInvoke;
using Serilog;

using Windows.Graphics;

using WinRT.Interop;

namespace PelroLor.Downloader.App;

public sealed partial class AppWindow : Window
{
    /// <summary>
    /// Set by the Activated handler: true for code- and pointer-activated states, false only when
    /// deactivated.
    /// </summary>
    public bool IsActive { get; set; }


    public AppWindow()
    {
        InitializeComponent();
        Title = $"PelroLor Downloader v{AppConfig.GetVersionString()}";
        SetIcon("Assets/Icon.ico");

        Activated += AppWindow_Activated;

    }

    public void LoadServicePage()
    {
        MainFrame.Content = new ServicePage();
    }

    public void LoadMainPage()
    {
        MainFrame.Content = new MainPage();
    }

    public async void TryLoadConnection(string connectionId)
    {
        if (MainFrame.Content is MainPage mainPage)
        {
            try
            {
                mainPage.NavigateToConnection(connectionId);
            }
            catch (Exception ex)
            {
                await NotificationHelper.ShowMessageAsync(ex.Message);
            }
        }
    }

    void SetIcon(string iconFile)
    {
        // Resolved against the process's current working directory, not the executable's folder.
        iconFile = Path.GetFullPath(iconFile);

        var hWnd = WindowNative.GetWindowHandle(this);
        var handle = User32.LoadImage(IntPtr.Zero, iconFile, User32.ImageType.IMAGE_ICON, 16, 16, User32.LoadImageFlags.LR_LOADFROMFILE);
        // A wParam of 0 is ICON_SMALL, so this sets only the small icon.
        User32.SendMessage(hWnd, User32.WindowMessage.WM_SETICON, new IntPtr(0), handle);
    }

    private void AppWindow_Activated(object sender, Microsoft.UI.Xaml.WindowActivatedEventArgs args)
    {
        IsActive = args.WindowActivationState != WindowActivationState.Deactivated;
    }
}
