namespace PelroLor.Downloader.Data.Extensions;

/// <summary>
/// Enum helper methods as extensions.
/// </summary>
public static class EnumExtension {
  /// <summary>
  /// Parses the name into T, the default member when it is not one.
  /// </summary>
  public static T ToEnum<T>(this string s) where T : struct {
    return Enum.TryParse(s, out T c) ? c : default;
  }
}
