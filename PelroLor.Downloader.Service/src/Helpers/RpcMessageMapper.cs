/*
 * Builds one AutoMapper configuration that converts, in both directions, between the service's
 * Protobuf messages and its data models, settings, authorization lists and notifications. The
 * constructor registers every map through the private Map helpers, validates the whole set, and
 * wraps it in a Mapper that both Map overloads share. Most maps are declared in the
 * model-to-message direction and then turned around with ReverseMap, with ForPath handling the
 * reverse-only conversions. Null strings are replaced with empty strings on the message side
 * because Protobuf-generated string setters reject null.
 */
using AutoMapper;
using AutoMapper.Configuration;
using Google.Protobuf.Collections;
using Google.Protobuf.WellKnownTypes;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using DownloaderData = PelroLor.Downloader.Data.Models;
using Messages = PelroLor.Downloader.ServiceDefinitions;
using Auth = PelroLor.Downloader.Service.Authorization;

namespace PelroLor.Downloader.Service.Helpers
{
    /// <summary>
    /// Provides Protobuf message mapping to AppData
    /// </summary>
    public class RpcMessageMapper : IMessageMapper
    {
        /// <summary>
        /// Mapper used to perform mappings
        /// </summary>
        private AutoMapper.Mapper mapper;
        /// <summary>
        /// Creates a new RpcMessageMapper instance
        /// </summary>
        public RpcMessageMapper()
        {
            // AutoMapper seals the configuration only after this lambda returns, so nested maps
            // can be registered in any order. For example, Connection.Downloads relies on the
            // DownloadFile map that is registered later.
            var config = new MapperConfiguration(cfg =>
                {
                    MapAccessControl(cfg);
                    MapSettings(cfg);
                    MapConnections(cfg);
                    MapDownloads(cfg);
                    MapLogMessages(cfg);
                    MapNotifications(cfg);
                    MapCredentials(cfg);
                });
            // Validation throws here, at construction, if any destination member has no source and
            // is not ignored. This is why members such as Mailuser, Mailpass, Username and Secret
            // are explicitly ignored.
            config.AssertConfigurationIsValid();
            mapper = new Mapper(config);
        }

        /// <summary>
        /// Maps the source type into the destination type
        /// </summary>
        /// <typeparam name="SrcType">Source data type</typeparam>
        /// <typeparam name="DstType">Destination data type</typeparam>
        /// <param name="source">Instance of source data type</param>
        /// <returns>instance of Destination data type</returns>
        /// <exception cref="ArgumentException">Mapping failed</exception>
        public DstType Map<SrcType, DstType>(SrcType source)
        {
            // Delegates to the shared mapper. Only the type pairs registered in the constructor,
            // including their reversed forms, can be mapped.
            return mapper.Map<SrcType, DstType>(source);
        }
        /// <summary>
        /// Maps the source type into the destination type
        /// </summary>
        /// <typeparam name="SrcType">Source data type</typeparam>
        /// <typeparam name="DstType">Destination data type</typeparam>
        /// <param name="source">Instance of source data type</param>
        /// <param name="destination">Destination instance to map the object into</param>
        /// <returns>instance of Destination data type</returns>
        /// <exception cref="ArgumentException">Mapping failed</exception>
        public DstType Map<SrcType, DstType>(SrcType source, DstType destination)
        {
            // Writes the mapped members into the given instance and returns that same instance.
            // Members the map does not set keep their current values.
            return mapper.Map<SrcType, DstType>(source, destination);
        }

        private void MapAccessControl(IMapperConfigurationExpression config)
        {
            // The entry is constructed from the message's SID alone, so the incoming display name
            // does not feed its construction.
            config.CreateMap<Messages.AccessEntry, Auth.AccessControlEntry>().ConstructUsing(ae => Auth.AccessControlEntry.FromSid(ae.Sid));

            // The member names differ in casing between the two types (SID versus Sid), so each
            // member is mapped explicitly.
            config.CreateMap<Auth.AccessControlEntry, Messages.AccessEntry>()
                .ForMember(ae => ae.Sid, act => act.MapFrom(src => src.SID))
                .ForMember(ae => ae.Displayname, act => act.MapFrom(src => src.DisplayName));

            // The list is rebuilt only from the SIDs of the message entries.
            config.CreateMap<Messages.AccessList, Auth.AccessControlList>()
                .ConstructUsing(al => new Auth.AccessControlList(al.Entries.Select(ae => ae.Sid)));
            // Each element of the enumerated list goes through the
            // AccessControlEntry-to-AccessEntry map above.
            config.CreateMap<Auth.AccessControlList, Messages.AccessList>()
                .ForMember(al => al.Entries, act => act.MapFrom(src => src.AsEnumerable()));
        }

        private void MapSettings(IMapperConfigurationExpression config)
        {
            // ReverseMap inverts these simple member paths, so SystemSettings messages map back
            // onto DownloaderSettings without extra configuration.
            config.CreateMap<DownloaderSettings, Messages.SystemSettings>()
                .ForMember(dest => dest.Autoupdateinterval, act => act.MapFrom(src => src.AutoUpdateInterval))
                .ForMember(dest => dest.Maximumretries, act => act.MapFrom(src => src.MaximumRetries))
                .ForMember(dest => dest.Maxconcurrentdownloads, act => act.MapFrom(src => src.MaxConcurrentDownloads))
                .ForMember(dest => dest.Maxdaystokeepconnectionlogs, act => act.MapFrom(src => src.MaxDaysToKeepConnectionLogs))
                .ForMember(dest => dest.Notifyfailureafterhours, act => act.MapFrom(src => src.NotifyFailureAfterHours)).ReverseMap();

            config.CreateMap<EmailSettings, Messages.MailSettings>()
                .ForMember(dest => dest.Enablemailnotification, act => act.MapFrom(src => src.EnableEmailNotification))
                .ForMember(dest => dest.Mailfrom, act => act.MapFrom(src => src.MailFrom))
                .ForMember(dest => dest.Mailto, act => act.MapFrom(src => src.MailTo))
                .ForMember(dest => dest.Mailserver, act => act.MapFrom(src => src.MailServer))
                .ForMember(dest => dest.Mailtlsrequired, act => act.MapFrom(src => src.MailTlsRequired))
                .ForMember(dest => dest.Mailuser, act => act.Ignore())
                .ForMember(dest => dest.Mailpass, act => act.Ignore())
                .ReverseMap();
        }

        private void MapConnections(IMapperConfigurationExpression config)
        {
            // Each NullSubstitute adds to the MapFrom configured on the same member just before
            // it. For example, a null BaseUrl becomes an empty Baseurl rather than a rejected
            // null.
            config.CreateMap<DownloaderData.DownloadConnection, Messages.Connection>()
                .ForMember(dest => dest.Id, act => act.MapFrom(src => src.Id))
                .ForMember(dest => dest.Name, act => act.MapFrom(src => src.Name))
                .ForMember(dest => dest.Baseurl, act => act.MapFrom(src => src.BaseUrl))
                .ForMember(dest => dest.Baseurl, act => act.NullSubstitute(string.Empty))
                .ForMember(dest => dest.Providertype, act => act.MapFrom(src => src.ProviderType))
                .ForMember(dest => dest.Downloadpath, act => act.MapFrom(src => src.DownloadPath))
                .ForMember(dest => dest.Downloadpath, act => act.NullSubstitute(string.Empty))
                .ForMember(dest => dest.Overwritefiles, act => act.MapFrom(src => src.OverwriteFiles))
                .ForMember(dest => dest.Emailnotify, act => act.MapFrom(src => src.SendEmailNotification))
                .ForMember(dest => dest.Emailto, act => act.MapFrom(src => src.EmailNotificationAddress))
                .ForMember(dest => dest.Emailto, act => act.NullSubstitute(string.Empty))
                .ForMember(dest => dest.Downloads, act => act.MapFrom(src => src.Files))
                .ForMember(dest => dest.Relatedlogs, act => act.MapFrom(src => src.RelatedLogs))
                .ForMember(dest => dest.Isdeleted, act => act.MapFrom(src => src.IsDeleted))
                .ForMember(dest => dest.Access, act => act.MapFrom(src => new Auth.AccessControlList(src.AccessList)))
                .ForMember(dest => dest.Providerapp, act => act.MapFrom(src => src.ProviderApp))
                .ForMember(dest => dest.Providerapp, act => act.NullSubstitute(string.Empty))
                .ForMember(dest => dest.Username, act => act.Ignore())
                .ForMember(dest => dest.Secret, act => act.Ignore())
                .ReverseMap()
                .ForPath(s => s.AccessList, act => act.MapFrom(src => src.Access.Select(ae => ae.Sid).ToList()));
        }

        private void MapDownloads(IMapperConfigurationExpression config)
        {
            // Files and logs inside a connection are converted through this map and the
            // DownloadLog map.
            config.CreateMap<DownloaderData.DownloadFile, Messages.DownloadOp>()
                .ForMember(dest => dest.Id, act => act.MapFrom(src => src.Id))
                .ForMember(dest => dest.Connectionid, act => act.MapFrom(src => src.DownloadConnectionId))
                .ForMember(dest => dest.Title, act => act.MapFrom(src => src.FriendlyName))
                .ForMember(dest => dest.Size, act => act.MapFrom(src => src.FileSizeInBytes))
                .ForMember(dest => dest.Status, act => act.MapFrom(src => src.DownloadStatusCode))
                .ForMember(dest => dest.Progress, act => act.MapFrom(src => src.Progress))
                .ForMember(dest => dest.Relatedlogs, act => act.MapFrom(src => src.RelatedLogs))
                .ForMember(dest => dest.Isavailable, act => act.MapFrom(src => src.IsAvailable))
                .ForMember(dest => dest.Lastupdated, act => act.MapFrom(src => Timestamp.FromDateTime(DateTime.SpecifyKind(src.LastStatusUpdate.HasValue ? src.LastStatusUpdate.Value : DateTime.MinValue, DateTimeKind.Utc))))
                .ReverseMap()
                .ForPath(s => s.LastStatusUpdate, act => act.MapFrom(src => src.Lastupdated.ToDateTime() == DateTime.MinValue ? (DateTime?)null : src.Lastupdated.ToDateTime()))
                .IgnoreAllPropertiesWithAnInaccessibleSetter();

            // Description travels as Label, and the reverse map carries Label back into
            // Description.
            config.CreateMap<DownloaderData.DownloadStatus, Messages.StatusDef>()
                .ForMember(dest => dest.Code, act => act.MapFrom(src => src.Code))
                .ForMember(dest => dest.Label, act => act.MapFrom(src => src.Description)).ReverseMap();
        }

        private void MapLogMessages(IMapperConfigurationExpression config)
        {
            config.CreateMap<DownloaderData.DownloadLog, Messages.LogEntry>()
                .ForMember(dest => dest.Id, act => act.MapFrom(src => src.Id))
                .ForMember(dest => dest.Key, act => act.MapFrom(src => src.MessageKey))
                .ForMember(dest => dest.Message, act => act.MapFrom(src => src.Message))
                .ForMember(dest => dest.Logtime, act => act.MapFrom(src => Timestamp.FromDateTime(DateTime.SpecifyKind(src.LogTime, DateTimeKind.Utc))))
                .ReverseMap()
                .ForPath(s => s.LogTime, act => act.MapFrom(src => src.Logtime.ToDateTime()));
        }

        private void MapNotifications(IMapperConfigurationExpression config)
        {
            config.CreateMap<Utilities.NotificationMessage, Messages.Notification>()
                .ForMember(dest => dest.Subject, act => act.MapFrom(src => src.Subject))
                .ForMember(dest => dest.Message, act => act.MapFrom(src => src.Message))
                .ForMember(dest => dest.Connectionid, act => act.MapFrom(src => src.ConnectionId ?? string.Empty))
                .ReverseMap()
                .ForPath(s => s.ConnectionId, act => act.MapFrom(src => src.Connectionid ?? string.Empty));
        }

        private void MapCredentials(IMapperConfigurationExpression config)
        {
            // Unlike the connection and mail maps, this response carries the secret. A null Secret
            // or UserLabel is sent as an empty string, and ReverseMap copies Secret and Label back
            // onto the credential.
            config.CreateMap<DownloaderData.Credential, Messages.SysCredentialResponse>()
                .ForMember(dest => dest.Id, act => act.MapFrom(src => src.Id))
                .ForMember(dest => dest.Username, act => act.MapFrom(src => src.Username))
                .ForMember(dest => dest.Secret, act => act.MapFrom(src => src.Secret))
                .ForMember(dest => dest.Secret, act => act.NullSubstitute(string.Empty))
                .ForMember(dest => dest.Label, act => act.MapFrom(src => src.UserLabel))
                .ForMember(dest => dest.Label, act => act.NullSubstitute(string.Empty))
                .ReverseMap();
        }

    }
}
