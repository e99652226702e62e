using PelroLor.Downloader.Data.Extensions;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace PelroLor.Downloader.Data.Models;

/// <summary>
/// Describes a download status code.
/// </summary>
public class DownloadStatus {
  /// <summary>
  /// The primary key is the enum name, so there is at most one row per DownloadStatusCode member.
  /// </summary>
  [Key]
  [Required]
  public string Code { get => StatusCode.ToString(); set => StatusCode = value.ToEnum<DownloadStatusCode>(); }

  // Converts the stored string based value to the code enum index value
  [NotMapped]
  [JsonIgnore]
  public DownloadStatusCode StatusCode { get; set; }

  [Required]
  public string Description { get; set; }
}
