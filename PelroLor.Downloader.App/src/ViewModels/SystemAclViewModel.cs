/*
 * A row model for one system access key, holding its label, entries and status. The properties
 * raise no change notifications when set, so after updating Status or Entries the caller must call
 * TriggerPropertiesChanged to refresh bindings. StatusText is the enum value's Description
 * attribute, read through ToDescription.
 */
using PelroLor.Downloader.App.ViewModels;
using PelroLor.Downloader.ServiceDefinitions;
using System.ComponentModel;
using PelroLor.Downloader.App.Extensions;
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace PelroLor.Downloader.App.ViewModels;

public class SystemAclViewModel : BindableBase
{
    public enum AclStatus
    {
        /// <summary>
        /// An empty description makes None show blank status text.
        /// </summary>
        [Description("")]
        None,
        [Description("Allow All")]
        AllowAll,
        [Description("Restricted")]
        Restricted,
        [Description("Error")]
        Error
    }

    public SystemAccessKey Key { get; set; }

    public string Label { get; set; }

    public IEnumerable<AccessEntry> Entries { get; set; }

    public AclStatus Status { get; set; } = AclStatus.None;

    public string StatusText
    {
        get => Status.ToDescription();
    }

    public bool IsEditAllowed
    {
        // None and Error both disable editing.
        get => Status == AclStatus.AllowAll || Status == AclStatus.Restricted;
    }

    public void TriggerPropertiesChanged()
    {
        OnPropertyChanged(nameof(Status));
        OnPropertyChanged(nameof(StatusText));
        OnPropertyChanged(nameof(Entries));
        OnPropertyChanged(nameof(IsEditAllowed));
    }
}
