/*
 * Builds, once, the protobuf file descriptor for the system channel schema, which the message
 * types use for reflection. For example, SystemRequest.Descriptor takes its entry at index 0. The
 * static constructor decodes the schema bytes and registers each message's CLR type, parser and
 * property names with the descriptor. The descriptor pairs the type entries with the schema's
 * messages by position, so their order must follow the schema.
 */
using System;
using Google.Protobuf.Reflection;

namespace PelroLor.Downloader.ServiceDefinitions;

/// <summary>
/// Reflection information for systemchannel.proto: its messages SystemRequest, SystemSettings and
/// MailSettings, in that order.
/// </summary>
public static class SystemchannelReflection
{
    /// <summary>
    /// Set only by the static constructor, which runs before Descriptor is first read.
    /// </summary>
    private static readonly FileDescriptor descriptor;

    public static FileDescriptor Descriptor => descriptor;

    /// <summary>
    /// The bytes are the serialised FileDescriptorProto of systemchannel.proto as protoc writes
    /// it; they change only with the schema.
    /// </summary>
    static SystemchannelReflection()
    {
        // Base64 carries the binary schema in source. The property names registered below must
        // match the fields it declares.
        byte[] descriptorData = Convert.FromBase64String(
            string.Concat(
                "ChNzeXN0ZW1jaGFubmVsLnByb3RvEgpkb3dubG9hZGVyIg8KDVN5c3RlbVJl",
                "cXVlc3QiywEKDlN5c3RlbVNldHRpbmdzEhoKEmF1dG91cGRhdGVpbnRlcnZh",
                "bBgBIAEoBRIWCg5tYXhpbXVtcmV0cmllcxgCIAEoBRIeChZtYXhjb25jdXJy",
                "ZW50ZG93bmxvYWRzGAMgASgFEiMKG21heGRheXN0b2tlZXBjb25uZWN0aW9u",
                "bG9ncxgEIAEoBRIfChdub3RpZnlmYWlsdXJlYWZ0ZXJob3VycxgFIAEoBRIf",
                "ChdzYWxlc2ZvcmNlZG93bmxvYWRkZWxheRgGIAEoBSKhAQoMTWFpbFNldHRp",
                "bmdzEh4KFmVuYWJsZW1haWxub3RpZmljYXRpb24YASABKAgSEAoIbWFpbGZy",
                "b20YAiABKAkSDgoGbWFpbHRvGAMgASgJEhIKCm1haWxzZXJ2ZXIYBCABKAkS",
                "FwoPbWFpbHRsc3JlcXVpcmVkGAUgASgIEhAKCG1haWx1c2VyGAYgASgJEhAK",
                "CG1haWxwYXNzGAcgASgJQimqAiZQZWxyb0xvci5Eb3dubG9hZGVyLlNlcnZp",
                "Y2VEZWZpbml0aW9uc2IGcHJvdG8z"));
        // The empty array means the schema depends on no other proto files. Each names array lists
        // the message's properties in field order, and null marks SystemRequest as having none.
        descriptor = FileDescriptor.FromGeneratedCode(descriptorData,
            new FileDescriptor[] { },
            new GeneratedClrTypeInfo(null, null, new GeneratedClrTypeInfo[] {
                new GeneratedClrTypeInfo(typeof(SystemRequest), SystemRequest.Parser, null, null, null, null, null),
                new GeneratedClrTypeInfo(typeof(SystemSettings), SystemSettings.Parser, new[] { "Autoupdateinterval", "Maximumretries", "Maxconcurrentdownloads", "Maxdaystokeepconnectionlogs", "Notifyfailureafterhours", "Salesforcedownloaddelay" }, null, null, null, null),
                new GeneratedClrTypeInfo(typeof(MailSettings), MailSettings.Parser, new[] { "Enablemailnotification", "Mailfrom", "Mailto", "Mailserver", "Mailtlsrequired", "Mailuser", "Mailpass" }, null, null, null, null)
            }));
    }
}
