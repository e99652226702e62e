/*
 * Holds six integer system settings as a protobuf message and converts them to and from the
 * protobuf binary wire format. Every value is an int32 whose default is 0, and 0 is treated as
 * unset throughout: it is not written, not hashed and not merged. Output runs from WriteTo into
 * InternalWriteTo, with CalculateSize counting the same bytes in the same order of conditions.
 * Input runs from MergeFrom(CodedInputStream) into InternalMergeFrom, which overwrites fields as
 * tags arrive and keeps unrecognized fields in _unknownFields so they are written out again.
 */
using System;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace PelroLor.Downloader.ServiceDefinitions;

[DebuggerDisplay("{ToString(),nq}")]
public sealed class SystemSettings : IMessage<SystemSettings>, IMessage, IEquatable<SystemSettings>, IDeepCloneable<SystemSettings>, IBufferMessage
{
    /// <summary>
    /// The factory gives the parser an empty instance to read into.
    /// </summary>
    private static readonly MessageParser<SystemSettings> _parser = new MessageParser<SystemSettings>(() => new SystemSettings());

    /// <summary>
    /// Field numbers 1 to 6 appear in the wire tags as number * 8, since all six are varints,
    /// giving tags 8, 16, 24, 32, 40 and 48.
    /// </summary>
    public const int AutoupdateintervalFieldNumber = 1;
    public const int MaximumretriesFieldNumber = 2;
    public const int MaxconcurrentdownloadsFieldNumber = 3;
    public const int MaxdaystokeepconnectionlogsFieldNumber = 4;
    public const int NotifyfailureafterhoursFieldNumber = 5;
    public const int SalesforcedownloaddelayFieldNumber = 6;

    /// <summary>
    /// Null until an unrecognized field is read or merged in; every use checks for null first.
    /// </summary>
    private UnknownFieldSet _unknownFields;
    private int autoupdateinterval_;
    private int maximumretries_;
    private int maxconcurrentdownloads_;
    private int maxdaystokeepconnectionlogs_;
    private int notifyfailureafterhours_;
    private int salesforcedownloaddelay_;

    public static MessageParser<SystemSettings> Parser => _parser;

    /// <summary>
    /// Looked up by position 1 in the reflection descriptor's message list, so this index must
    /// agree with that list's order.
    /// </summary>
    public static MessageDescriptor Descriptor => SystemchannelReflection.Descriptor.MessageTypes[1];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public SystemSettings()
    {
    }

    /// <summary>
    /// All six values are ints, so plain assignment copies them; only the unknown fields need
    /// UnknownFieldSet.Clone.
    /// </summary>
    public SystemSettings(SystemSettings other) : this()
    {
        autoupdateinterval_ = other.autoupdateinterval_;
        maximumretries_ = other.maximumretries_;
        maxconcurrentdownloads_ = other.maxconcurrentdownloads_;
        maxdaystokeepconnectionlogs_ = other.maxdaystokeepconnectionlogs_;
        notifyfailureafterhours_ = other.notifyfailureafterhours_;
        salesforcedownloaddelay_ = other.salesforcedownloaddelay_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public SystemSettings Clone()
    {
        return new SystemSettings(this);
    }

    /// <summary>
    /// No setter checks a range, so negative values are stored and serialized like any others.
    /// </summary>
    public int Autoupdateinterval
    {
        get { return autoupdateinterval_; }
        set { autoupdateinterval_ = value; }
    }

    public int Maximumretries
    {
        get { return maximumretries_; }
        set { maximumretries_ = value; }
    }

    public int Maxconcurrentdownloads
    {
        get { return maxconcurrentdownloads_; }
        set { maxconcurrentdownloads_ = value; }
    }

    public int Maxdaystokeepconnectionlogs
    {
        get { return maxdaystokeepconnectionlogs_; }
        set { maxdaystokeepconnectionlogs_ = value; }
    }

    public int Notifyfailureafterhours
    {
        get { return notifyfailureafterhours_; }
        set { notifyfailureafterhours_ = value; }
    }

    public int Salesforcedownloaddelay
    {
        get { return salesforcedownloaddelay_; }
        set { salesforcedownloaddelay_ = value; }
    }

    public override bool Equals(object other)
    {
        return Equals(other as SystemSettings);
    }

    /// <summary>
    /// Unknown fields take part in the comparison, so equal settings with different unknown fields
    /// are unequal.
    /// </summary>
    public bool Equals(SystemSettings other)
    {
        if (ReferenceEquals(other, null)) return false;
        if (ReferenceEquals(other, this)) return true;
        return Autoupdateinterval == other.Autoupdateinterval
            && Maximumretries == other.Maximumretries
            && Maxconcurrentdownloads == other.Maxconcurrentdownloads
            && Maxdaystokeepconnectionlogs == other.Maxdaystokeepconnectionlogs
            && Notifyfailureafterhours == other.Notifyfailureafterhours
            && Salesforcedownloaddelay == other.Salesforcedownloaddelay
            && Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        // An int hashes to its own value, so equal values in two fields cancel under XOR: retries
        // 3 and concurrent downloads 3 give 1 ^ 3 ^ 3 = 1, the same hash as an empty message.
        int hash = 1;
        if (Autoupdateinterval != 0) hash ^= Autoupdateinterval.GetHashCode();
        if (Maximumretries != 0) hash ^= Maximumretries.GetHashCode();
        if (Maxconcurrentdownloads != 0) hash ^= Maxconcurrentdownloads.GetHashCode();
        if (Maxdaystokeepconnectionlogs != 0) hash ^= Maxdaystokeepconnectionlogs.GetHashCode();
        if (Notifyfailureafterhours != 0) hash ^= Notifyfailureafterhours.GetHashCode();
        if (Salesforcedownloaddelay != 0) hash ^= Salesforcedownloaddelay.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    public override string ToString()
    {
        return JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    /// <summary>
    /// Zero fields are skipped, so sending 0 and leaving a field out encode identically and a
    /// reader cannot tell them apart.
    /// </summary>
    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (Autoupdateinterval != 0)
        {
            // Tag 8 is field 1 with varint wire type; each later field adds 8 to the tag.
            output.WriteRawTag(8);
            output.WriteInt32(Autoupdateinterval);
        }
        if (Maximumretries != 0)
        {
            output.WriteRawTag(16);
            output.WriteInt32(Maximumretries);
        }
        if (Maxconcurrentdownloads != 0)
        {
            output.WriteRawTag(24);
            output.WriteInt32(Maxconcurrentdownloads);
        }
        if (Maxdaystokeepconnectionlogs != 0)
        {
            output.WriteRawTag(32);
            output.WriteInt32(Maxdaystokeepconnectionlogs);
        }
        if (Notifyfailureafterhours != 0)
        {
            output.WriteRawTag(40);
            output.WriteInt32(Notifyfailureafterhours);
        }
        if (Salesforcedownloaddelay != 0)
        {
            output.WriteRawTag(48);
            output.WriteInt32(Salesforcedownloaddelay);
        }
        // Unknown fields are written after all known fields.
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    /// <summary>
    /// Each condition must match InternalWriteTo, or a length prefix computed from this size would
    /// disagree with the bytes written.
    /// </summary>
    public int CalculateSize()
    {
        int size = 0;
        // One tag byte plus the varint length of the value: 300 needs 2 bytes, so 3 in total,
        // while any negative int32 is sign-extended to 10 bytes, giving 11.
        if (Autoupdateinterval != 0) size += 1 + CodedOutputStream.ComputeInt32Size(Autoupdateinterval);
        if (Maximumretries != 0) size += 1 + CodedOutputStream.ComputeInt32Size(Maximumretries);
        if (Maxconcurrentdownloads != 0) size += 1 + CodedOutputStream.ComputeInt32Size(Maxconcurrentdownloads);
        if (Maxdaystokeepconnectionlogs != 0) size += 1 + CodedOutputStream.ComputeInt32Size(Maxdaystokeepconnectionlogs);
        if (Notifyfailureafterhours != 0) size += 1 + CodedOutputStream.ComputeInt32Size(Notifyfailureafterhours);
        if (Salesforcedownloaddelay != 0) size += 1 + CodedOutputStream.ComputeInt32Size(Salesforcedownloaddelay);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    /// <summary>
    /// Only non-zero values are copied, so a merge can never set a field back to 0; a null argument
    /// leaves this message untouched.
    /// </summary>
    public void MergeFrom(SystemSettings other)
    {
        if (other == null) return;
        if (other.Autoupdateinterval != 0) Autoupdateinterval = other.Autoupdateinterval;
        if (other.Maximumretries != 0) Maximumretries = other.Maximumretries;
        if (other.Maxconcurrentdownloads != 0) Maxconcurrentdownloads = other.Maxconcurrentdownloads;
        if (other.Maxdaystokeepconnectionlogs != 0) Maxdaystokeepconnectionlogs = other.Maxdaystokeepconnectionlogs;
        if (other.Notifyfailureafterhours != 0) Notifyfailureafterhours = other.Notifyfailureafterhours;
        if (other.Salesforcedownloaddelay != 0) Salesforcedownloaddelay = other.Salesforcedownloaddelay;
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        // ReadTag returns 0 at the end of the input, which stops the loop.
        while ((tag = input.ReadTag()) != 0)
        {
            // Wire type 4 ends a group, so returning lets an enclosing parser continue when this
            // message was read as a group.
            if ((tag & 7) == 4)
            {
                return;
            }
            switch (tag)
            {
                case 8:
                    // A repeated tag replaces the earlier value, so the last occurrence wins.
                    Autoupdateinterval = input.ReadInt32();
                    break;
                case 16:
                    Maximumretries = input.ReadInt32();
                    break;
                case 24:
                    Maxconcurrentdownloads = input.ReadInt32();
                    break;
                case 32:
                    Maxdaystokeepconnectionlogs = input.ReadInt32();
                    break;
                case 40:
                    Notifyfailureafterhours = input.ReadInt32();
                    break;
                case 48:
                    Salesforcedownloaddelay = input.ReadInt32();
                    break;
                default:
                    // Any other tag, including a known field number with an unexpected wire type,
                    // is stored in _unknownFields instead of being discarded.
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}
