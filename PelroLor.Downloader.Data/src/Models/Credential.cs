using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace PelroLor.Downloader.Data.Models;

/// <summary>
/// Simple model to hold login details.
/// </summary>
public class Credential {
  /// <summary>
  /// Only EncryptedSecret is stored; Secret is marked NotMapped and JsonIgnore, so a decrypted
  /// value never reaches the database or JSON output.
  /// </summary>
  public string Id { get; set; }
  public string Username { get; set; }
  public string EncryptedSecret { get; set; }

  public DateTime LastUpdated { get; set; }

  /// <summary>
  /// User-friendly label given to the credential.
  /// </summary>
  public string UserLabel { get; set; }

  /// <summary>
  /// Decrypted, unpersisted and doesn't do anything other than holding the password.
  /// </summary>
  [NotMapped]
  [JsonIgnore]
  public string Secret { get; set; }
}
