/*
 * Holds mail-notification settings as a protobuf message with seven fields and converts them to
 * and from the protobuf binary wire format. Values live in private backing fields reached through
 * properties, and the string setters reject null, so every string stays non-null and an empty
 * string means unset. Writing runs from WriteTo into InternalWriteTo, which emits only fields that
 * differ from their default, and CalculateSize must count exactly the bytes that method writes.
 * Parsing runs from MergeFrom(CodedInputStream) into InternalMergeFrom, which lays read values
 * over the existing ones and keeps unrecognized fields in _unknownFields so they are written out
 * again.
 */
using System;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace PelroLor.Downloader.ServiceDefinitions;

[DebuggerDisplay("{ToString(),nq}")]
public sealed class MailSettings : IMessage<MailSettings>, IMessage, IEquatable<MailSettings>, IDeepCloneable<MailSettings>, IBufferMessage
{
    /// <summary>
    /// The factory gives the parser an empty instance to read into.
    /// </summary>
    private static readonly MessageParser<MailSettings> _parser = new MessageParser<MailSettings>(() => new MailSettings());

    /// <summary>
    /// Each field number appears in the wire tag as number * 8 + wire type, so field 2 (a string,
    /// wire type 2) becomes tag 18 below.
    /// </summary>
    public const int EnablemailnotificationFieldNumber = 1;
    public const int MailfromFieldNumber = 2;
    public const int MailtoFieldNumber = 3;
    public const int MailserverFieldNumber = 4;
    public const int MailtlsrequiredFieldNumber = 5;
    public const int MailuserFieldNumber = 6;
    public const int MailpassFieldNumber = 7;

    /// <summary>
    /// Stays null until an unrecognized field is read or merged in, which is why every use checks
    /// for null.
    /// </summary>
    private UnknownFieldSet _unknownFields;
    private bool enablemailnotification_;
    private string mailfrom_ = "";
    private string mailto_ = "";
    private string mailserver_ = "";
    private bool mailtlsrequired_;
    private string mailuser_ = "";
    private string mailpass_ = "";

    public static MessageParser<MailSettings> Parser => _parser;

    /// <summary>
    /// Looked up by position 2 in the reflection descriptor's message list, so this index must
    /// agree with that list's order.
    /// </summary>
    public static MessageDescriptor Descriptor => SystemchannelReflection.Descriptor.MessageTypes[2];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public MailSettings()
    {
    }

    /// <summary>
    /// Strings are immutable, so copying the references gives an independent copy, and the unknown
    /// fields go through UnknownFieldSet.Clone.
    /// </summary>
    public MailSettings(MailSettings other) : this()
    {
        enablemailnotification_ = other.enablemailnotification_;
        mailfrom_ = other.mailfrom_;
        mailto_ = other.mailto_;
        mailserver_ = other.mailserver_;
        mailtlsrequired_ = other.mailtlsrequired_;
        mailuser_ = other.mailuser_;
        mailpass_ = other.mailpass_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public MailSettings Clone()
    {
        return new MailSettings(this);
    }

    public bool Enablemailnotification
    {
        get { return enablemailnotification_; }
        set { enablemailnotification_ = value; }
    }

    public string Mailfrom
    {
        get { return mailfrom_; }
        // CheckNotNull throws ArgumentNullException on null, which keeps the Length checks
        // elsewhere from ever meeting a null string.
        set { mailfrom_ = ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    public string Mailto
    {
        get { return mailto_; }
        set { mailto_ = ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    public string Mailserver
    {
        get { return mailserver_; }
        set { mailserver_ = ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    public bool Mailtlsrequired
    {
        get { return mailtlsrequired_; }
        set { mailtlsrequired_ = value; }
    }

    public string Mailuser
    {
        get { return mailuser_; }
        set { mailuser_ = ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    public string Mailpass
    {
        get { return mailpass_; }
        set { mailpass_ = ProtoPreconditions.CheckNotNull(value, "value"); }
    }

    public override bool Equals(object other)
    {
        return Equals(other as MailSettings);
    }

    public bool Equals(MailSettings other)
    {
        if (ReferenceEquals(other, null)) return false;
        if (ReferenceEquals(other, this)) return true;
        // Unknown fields take part in the comparison, so two messages with the same seven values
        // but different unknown fields are unequal.
        return Enablemailnotification == other.Enablemailnotification
            && Mailfrom == other.Mailfrom
            && Mailto == other.Mailto
            && Mailserver == other.Mailserver
            && Mailtlsrequired == other.Mailtlsrequired
            && Mailuser == other.Mailuser
            && Mailpass == other.Mailpass
            && Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        // Only non-default fields are mixed in, so an unset field and one set to false or empty
        // give the same hash, which matches Equals.
        int hash = 1;
        if (Enablemailnotification) hash ^= Enablemailnotification.GetHashCode();
        if (Mailfrom.Length != 0) hash ^= Mailfrom.GetHashCode();
        if (Mailto.Length != 0) hash ^= Mailto.GetHashCode();
        if (Mailserver.Length != 0) hash ^= Mailserver.GetHashCode();
        if (Mailtlsrequired) hash ^= Mailtlsrequired.GetHashCode();
        if (Mailuser.Length != 0) hash ^= Mailuser.GetHashCode();
        if (Mailpass.Length != 0) hash ^= Mailpass.GetHashCode();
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

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        // Fields holding false or an empty string are skipped, so a default value and an absent
        // field encode the same way; tag 8 is field 1 with varint wire type.
        if (Enablemailnotification)
        {
            output.WriteRawTag(8);
            output.WriteBool(Enablemailnotification);
        }
        if (Mailfrom.Length != 0)
        {
            // 18 is field 2 length-delimited (2 * 8 + 2); tags 26, 34, 50 and 58 follow the same
            // rule for fields 3, 4, 6 and 7.
            output.WriteRawTag(18);
            output.WriteString(Mailfrom);
        }
        if (Mailto.Length != 0)
        {
            output.WriteRawTag(26);
            output.WriteString(Mailto);
        }
        if (Mailserver.Length != 0)
        {
            output.WriteRawTag(34);
            output.WriteString(Mailserver);
        }
        if (Mailtlsrequired)
        {
            // 40 is field 5 with varint wire type (5 * 8 + 0).
            output.WriteRawTag(40);
            output.WriteBool(Mailtlsrequired);
        }
        if (Mailuser.Length != 0)
        {
            output.WriteRawTag(50);
            output.WriteString(Mailuser);
        }
        if (Mailpass.Length != 0)
        {
            output.WriteRawTag(58);
            output.WriteString(Mailpass);
        }
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    /// <summary>
    /// Each condition must mirror InternalWriteTo, or a length prefix computed from this size would
    /// not match the bytes written.
    /// </summary>
    public int CalculateSize()
    {
        int size = 0;
        // A true bool costs 2 bytes, one tag byte and one value byte; a string costs one tag byte
        // plus ComputeStringSize, which includes its length prefix, so a 3-byte UTF-8 string adds
        // 1 + 1 + 3 = 5.
        if (Enablemailnotification) size += 2;
        if (Mailfrom.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Mailfrom);
        if (Mailto.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Mailto);
        if (Mailserver.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Mailserver);
        if (Mailtlsrequired) size += 2;
        if (Mailuser.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Mailuser);
        if (Mailpass.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Mailpass);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    /// <summary>
    /// Only non-default values are copied, so a merge can never reset a field to false or empty; a
    /// null argument leaves this message untouched.
    /// </summary>
    public void MergeFrom(MailSettings other)
    {
        if (other == null) return;
        if (other.Enablemailnotification) Enablemailnotification = other.Enablemailnotification;
        if (other.Mailfrom.Length != 0) Mailfrom = other.Mailfrom;
        if (other.Mailto.Length != 0) Mailto = other.Mailto;
        if (other.Mailserver.Length != 0) Mailserver = other.Mailserver;
        if (other.Mailtlsrequired) Mailtlsrequired = other.Mailtlsrequired;
        if (other.Mailuser.Length != 0) Mailuser = other.Mailuser;
        if (other.Mailpass.Length != 0) Mailpass = other.Mailpass;
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        // ReadTag returns 0 at the end of the input, which ends the loop.
        while ((tag = input.ReadTag()) != 0)
        {
            // Wire type 4 marks the end of a group, so returning here hands control back to the
            // enclosing parser when this message was read as a group.
            if ((tag & 7) == 4)
            {
                return;
            }
            switch (tag)
            {
                case 8:
                    // A repeated tag overwrites the earlier value, so the last occurrence wins.
                    Enablemailnotification = input.ReadBool();
                    break;
                case 18:
                    Mailfrom = input.ReadString();
                    break;
                case 26:
                    Mailto = input.ReadString();
                    break;
                case 34:
                    Mailserver = input.ReadString();
                    break;
                case 40:
                    Mailtlsrequired = input.ReadBool();
                    break;
                case 50:
                    Mailuser = input.ReadString();
                    break;
                case 58:
                    Mailpass = input.ReadString();
                    break;
                default:
                    // Any other tag lands here, including a known field number with an unexpected
                    // wire type such as tag 10, and is kept rather than dropped.
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}
