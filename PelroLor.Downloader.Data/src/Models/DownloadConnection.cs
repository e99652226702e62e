using Microsoft.EntityFrameworkCore;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace PelroLor.Downloader.Data.Models;

/// <summary>
/// Holds all the configurations for a given connection, may include more than one file.
/// Includes a list of email addresses used for notifications.
/// </summary>
public class DownloadConnection {

  #region DB Fields

  [Key]
  [Required]
  public string Id { get; set; }

  [Required]
  // References DownloadProvider->Key->TypeKey, additional code will be required for each new provider
  public string ProviderType { get; set; }

  // References DownloadProviderApp
  public string ProviderApp { get; set; }

  [Required]
  public string Name { get; set; }
  public string BaseUrl { get; set; }
  public string DownloadPath { get; set; }
  public bool OverwriteFiles { get; set; }
  public int CleanupAfterDays { get; set; }
  /// <summary>
  /// Read and written through AccessList, which keeps this as a JSON array of strings.
  /// </summary>
  public string AclRaw { get; set; } // raw JSON list of email addresses

  // notification settings
  public bool SendEmailNotification { get; set; }
  public string EmailNotificationAddress { get; set; }

  #endregion
  #region NotMappedFields, some are calculated ont he fly
  // The contents of one connection, there may be multiple files within one connection.
  public virtual ICollection<DownloadFile> Files { get; set; }

  /// <summary>
  /// This is a public field, not a property, so EF Core never maps it and it resets to false on
  /// every load.
  /// </summary>
  [NotMapped]
  [JsonIgnore]  // Temporary flag, should not be persisted.
  public bool IsDeleted = false;

  // Transposes the raw value into a list of emails.
  [NotMapped]
  [JsonIgnore]
  public List<string> AccessList {
    // Each get deserializes AclRaw again, so adding to the returned list does not change AclRaw;
    // assign the whole list back through the setter to persist it.
    get => string.IsNullOrEmpty(AclRaw) ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(AclRaw);
    // Assigning null stores the text "null", which is not empty, so the getter then returns null
    // rather than an empty list.
    set => AclRaw = JsonConvert.SerializeObject(value);
  }

  // Logs related to this connection, not persisted here.
  [NotMapped]
  [JsonIgnore]
  public ICollection<DownloadLog> RelatedLogs = new List<DownloadLog>();
  #endregion
}
