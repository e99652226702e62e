/*
 * Defines SystemRequest, a protobuf message with no declared fields. All of its content is the set
 * of unknown fields. Cloning, equality, hashing, sizing, writing and merging each act only on
 * _unknownFields, so two requests are equal exactly when they carry equal unknown fields. Parsing
 * goes through the static MessageParser into InternalMergeFrom, which keeps every tag it reads as
 * an unknown field.
 */
using System;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace PelroLor.Downloader.ServiceDefinitions;

[DebuggerDisplay("{ToString(),nq}")]
public sealed class SystemRequest : IMessage<SystemRequest>, IMessage, IEquatable<SystemRequest>, IDeepCloneable<SystemRequest>, IBufferMessage
{
    /// <summary>
    /// The request has no fields; only unknown fields sent by a newer peer are carried.
    /// </summary>
    private static readonly MessageParser<SystemRequest> _parser = new MessageParser<SystemRequest>(() => new SystemRequest());

    /// <summary>
    /// Null until a field is read or merged, and every member below treats null as "no fields".
    /// </summary>
    private UnknownFieldSet _unknownFields;

    public static MessageParser<SystemRequest> Parser => _parser;

    /// <summary>
    /// Index 0 is this message's position among the message types of the reflection descriptor.
    /// </summary>
    public static MessageDescriptor Descriptor => SystemchannelReflection.Descriptor.MessageTypes[0];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public SystemRequest()
    {
    }

    public SystemRequest(SystemRequest other) : this()
    {
        // Copies the unknown fields, so changes to the clone do not reach the source.
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public SystemRequest Clone()
    {
        return new SystemRequest(this);
    }

    public override bool Equals(object other)
    {
        return Equals(other as SystemRequest);
    }

    public bool Equals(SystemRequest other)
    {
        if (ReferenceEquals(other, null)) return false;
        if (ReferenceEquals(other, this)) return true;
        // With no declared fields, equality rests on the unknown fields alone. object.Equals is
        // true for two nulls, so two empty requests are equal.
        return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        // Starts at 1, so every empty request hashes to 1, which keeps hashing consistent with
        // Equals.
        int hash = 1;
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    public override string ToString()
    {
        return JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(CodedOutputStream output)
    {
        // WriteRawMessage routes to IBufferMessage.InternalWriteTo below.
        output.WriteRawMessage(this);
    }

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (_unknownFields != null)
        {
            _unknownFields.WriteTo(ref output);
        }
    }

    public int CalculateSize()
    {
        int size = 0;
        // An empty request serialises to zero bytes.
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    public void MergeFrom(SystemRequest other)
    {
        // Merging from null leaves this request unchanged.
        if (other == null) return;
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    /// <summary>
    /// Every tag is unknown here; reading stops at the end of input (tag 0) or an end-group tag.
    /// </summary>
    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            // Wire type 4 marks the end of a group. Returning here leaves that tag for the reader
            // of the enclosing group.
            if ((tag & 7) == 4)
            {
                return;
            }
            // Reads the field's value along with its tag, so the loop resumes at the next tag.
            _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
        }
    }
}
