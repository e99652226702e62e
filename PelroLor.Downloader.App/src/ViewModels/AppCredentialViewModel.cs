/*
 * Bindable app credential in which only Label raises change notifications; Id, ConsumerKey and
 * ConsumerSecret are plain properties.
 */
namespace PelroLor.Downloader.App.ViewModels;

public class AppCredentialViewModel : BindableBase
{
    private string _label;

    public string Id { get; set; }

    public string ConsumerKey { get; set; }

    public string ConsumerSecret { get; set; }

    public string Label
    {
        get => _label;
        set => Set(ref _label, value);
    }
}
