/*
 * Checks that the protobuf messages shared by the service and its clients come back equal after
 * serialising and parsing. It covers a connection holding nested downloads, logs and access
 * entries, and it checks that the optional download size keeps both a 64-bit value and its unset
 * state.
 */
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using PelroLor.Downloader.ServiceDefinitions;
using Xunit;

namespace PelroLor.Downloader.Tests;

public class ContractTests {
  [Fact]
  public void SettingsAndConnectionWithNestedMessagesRoundTrip() {
    var settings = new SystemSettings { Autoupdateinterval = 60, Maximumretries = 3, Salesforcedownloaddelay = 5 };
    Assert.Equal(settings, SystemSettings.Parser.ParseFrom(settings.ToByteArray()));

    var log = new LogEntry { Id = 7, Key = "QUEUE", Message = "queued", Logtime = Timestamp.FromDateTime(new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc)) };
    // 5,000,000,000 is above Int32.MaxValue, so this size only round-trips if the field carries 64
    // bits.
    var download = new DownloadOp { Id = 1, Connectionid = "c1", Title = "export.zip", Size = 5_000_000_000, Status = "Wait",
      Lastupdated = Timestamp.FromDateTime(new DateTime(2024, 5, 2, 9, 30, 0, DateTimeKind.Utc)) };
    download.Relatedlogs.Add(log);
    var connection = new Connection { Id = "c1", Name = "Org", Baseurl = "https://example.test", Providertype = "Salesforce", Cleanupafterdays = 30 };
    connection.Downloads.Add(download);
    // Size is never set on this download, so after parsing it reads back as null rather than zero.
    connection.Downloads.Add(new DownloadOp { Id = 2, Connectionid = "c1", Title = "unknown size" });
    connection.Relatedlogs.Add(log);
    connection.Access.Add(new AccessEntry { Sid = "S-1-5-32-544", Displayname = "Administrators" });

    var parsed = Connection.Parser.ParseFrom(connection.ToByteArray());
    Assert.Equal(connection, parsed);
    Assert.Equal(5_000_000_000, parsed.Downloads[0].Size);
    Assert.Null(parsed.Downloads[1].Size);
  }
}
