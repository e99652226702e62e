using PelroLor.Downloader.Data.Extensions;
using PelroLor.Downloader.Data.Models;
using Xunit;

namespace PelroLor.Downloader.Tests;

public class EnumExtensionTests {
  [Fact]
  public void StoredNamesReadBackAndUnknownNamesFallBackToTheFirstMember() {
    var file = new DownloadFile { DownloadStatusCode = "WillRetry" };
    Assert.Equal(DownloadStatusCode.WillRetry, file.StatusCode);
    Assert.True(file.IsPending);
    Assert.Equal(DownloadStatusCode.Wait, "Pending".ToEnum<DownloadStatusCode>());
  }
}
