using PelroLor.Downloader.Data.Extensions;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace PelroLor.Downloader.Data.Models;

/// <summary>
/// Describes a single file download, each will alos have a status assigned to it. Errors and metadata can also be attached to it.
/// Will be related back to a connection entry which will hold the configuration and access rights.
/// </summary>
public class DownloadFile {

  #region DB Fields

  public int Id { get; set; }

  // The actual resource location, with any authentication elements appended.
  public string FileUrl { get; set; }

  // What is is referred to by the user, otherwise will default to the short filename.
  public string FriendlyName { get; set; }
  public long? FileSizeInBytes { get; set; }  //2^63
  /// <summary>
  /// DatabaseGeneratedOption.None means the retry count is never filled in by the database; it is
  /// always the value the code sets.
  /// </summary>
  [DatabaseGenerated(DatabaseGeneratedOption.None)]
  public int NumberOfRetries { get; set; }
  public string DownloadId { set; get; }
  public string LocalFilename { set; get; }
  public string MetaData { get; set; }

  public DateTime? LastStatusUpdate { get; set; }

  // Stored as a string (name) in the database instead of the int, can now introduce anotehr status code without breaking things and can migrate later.
  [Required] public string DownloadStatusCode { get => _statusCode.ToString(); set => _statusCode = value.ToEnum<DownloadStatusCode>(); }
 
  // Link back to the parent connection for the file.
  [Required] public string DownloadConnectionId { get; set; }
  public virtual DownloadConnection Connection { get; set; }

  #endregion

  #region NotMapped Fields

  /// <summary>
  /// NotMapped on the private field is harmless; EF Core maps the DownloadStatusCode string
  /// property instead.
  /// </summary>
  [NotMapped]
  [JsonIgnore]
  private DownloadStatusCode _statusCode;

  // Converts the enum to almost a status bus so it can update the database with the last time it changed status.
  [NotMapped]
  [JsonIgnore]
  public DownloadStatusCode StatusCode {
    get => _statusCode;
    // Every assignment, even of the same status, stamps LastStatusUpdate, so it records the last
    // set rather than only real changes.
    set {
      _statusCode = value;
      // When status is complete and no progress is reported just muddle it through
      if(Progress == 0 && _statusCode == Models.DownloadStatusCode.Complete) { Progress = 100; }
      // Track the last time the download status changed.
      LastStatusUpdate = DateTime.Now;
    }
  }

  [NotMapped] [JsonIgnore] public int Progress { get; set; }

  [NotMapped]
  [JsonIgnore]
  public bool IsAvailable => !string.IsNullOrWhiteSpace(LocalFilename) && File.Exists(LocalFilename);
    
  [NotMapped]
  [JsonIgnore]
  public bool IsPending => StatusCode == Models.DownloadStatusCode.Wait || StatusCode == Models.DownloadStatusCode.WillRetry;

  [NotMapped]
  [JsonIgnore]
  public ICollection<DownloadLog> RelatedLogs = new List<DownloadLog>();

  #endregion
}
