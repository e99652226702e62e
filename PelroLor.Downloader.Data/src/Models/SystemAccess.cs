/*
 * Keys each access record by a SysKeys value stored as its name string, and keeps the list of
 * addresses as JSON text in AclRaw, which AccessList reads and writes.
 */
using PelroLor.Downloader.Data.Extensions;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace PelroLor.Downloader.Data.Models;

/// <summary>
/// Describes the access to a given resource: application, create or configure.
/// </summary>
public class SystemAccess {
  public enum SysKeys {
    Application, Create, Configure
  }

  [Key]
  [Required]
  [StringLength(18)]
  public string Key { get => SysKey.ToString(); set => SysKey = value.ToEnum<SysKeys>(); }
  [NotMapped]
  [JsonIgnore]
  public SysKeys SysKey { get; set; }
  public string AclRaw { get; set; }

  [NotMapped]
  [JsonIgnore]
  public List<string> AccessList {
    // Each read deserializes a fresh list, so changes to the returned list are lost unless it is
    // assigned back through the setter.
    get => string.IsNullOrEmpty(AclRaw) ? new List<string>() : JsonConvert.DeserializeObject<List<string>>(AclRaw);
    set => AclRaw = JsonConvert.SerializeObject(value);
  }
}
