/*
 * A dialog offering two license tiers, where each purchase button records its tier in LicenseType
 * and closes the dialog, so the caller reads LicenseType once the dialog has been dismissed.
 */
using static PelroLor.Downloader.App.Services.PaymentService;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace PelroLor.Downloader.App.UserControls;

public sealed partial class LicenseDialog : ContentDialog
{
    /// <summary>
    /// Set only by the two purchase handlers; if the dialog closes any other way it keeps whatever
    /// value it already had.
    /// </summary>
    public LicenseType LicenseType { get; set; }

    public string DialogTitle { get; set; } = "PelroLor Downloader license options";

    public LicenseDialog()
        => InitializeComponent();

    private void PurchaseStandard_Click(object sender, RoutedEventArgs e)
    {
        LicenseType = LicenseType.Standard;
        // Hide closes the dialog, which ends the caller's wait on it.
        Hide();
    }

    private void PurchaseEnterprise_Click(object sender, RoutedEventArgs e)
    {
        LicenseType = LicenseType.Enterprise;
        Hide();
    }
}
