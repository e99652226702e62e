using PelroLor.Downloader.Data.Extensions;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace PelroLor.Downloader.Data.Models;

/// <summary>
/// Used to log actions performed within a given connection, this is the only thing that can live without being persisted.
/// </summary>
public class DownloadLog {
  // Just a simple list of stings used for log messages, does need some versioning but refactoring run-time values shouldn't break it.
  public enum MessageKeys {
    /// <summary>
    /// Members have no explicit values; reorder freely because only names are stored, but keep
    /// existing names.
    /// </summary>
    QUEUE, ADD, RETRY, NLA, DOWNLOAD, FAIL, QUEUEFAIL, QNOTIFY, AUTH, LICENSENOTIFY
  }

  public long Id { get; set; }
  [Required] public DateTime LogTime { get; set; }

  /// <summary>
  /// For the enum version, this is saved as a string "value" so it doesn't affect anything if it changes in the code or are explicit, can migrate later.
  /// </summary>
  [Required]
  public string MessageKey {
    // The key is stored as its name, so renaming or removing a member breaks reading older rows
    // that use the old name.
    get => Key.ToString(); set => Key = value.ToEnum<MessageKeys>();
  }
  
  /// <summary>
  /// Stored as string, like almost everything else, it will happily store it as an int but the UI is so use to Strings so less effort to convert the enum into a text value.
  /// </summary>
  [NotMapped]
  [JsonIgnore]
  public MessageKeys Key { get; set; }

  /// <summary>
  /// The log message describing what this app is doing.
  /// </summary>
  [Required] public string Message { get; set; }

  [Required]
  public string DownloadConnectionId { get; set; }

  public DownloadLog() {
      // A log time is set on construction; when EF Core loads a row, the stored LogTime overwrites
      // it.
      LogTime = DateTime.Now;
    }
}
