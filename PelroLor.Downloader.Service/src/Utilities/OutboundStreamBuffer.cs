/*
 * Each instance buffers messages for one gRPC server stream and its user. Producers call
 * SendMessageIfAuthorized, which checks the access list against the stored user and queues the
 * message. A single AwaitMessagesAsync loop forwards queued messages to the stream writer in
 * order. The loop ends when the caller's token or Cancel fires; after that, Send and Cancel throw.
 */
using System.Security.Claims;
using System.Threading.Channels;
using Grpc.Core;
using PelroLor.Downloader.Service.Authorization;

namespace PelroLor.Downloader.Service.Utilities;

public class OutboundStreamBuffer<T>
{
    private IServerStreamWriter<T> streamWriter;
    private CancellationTokenSource cancellationSource;
    private Channel<T> messageBuffer;
    private ClaimsPrincipal user;

    public string Id { get; }

    public OutboundStreamBuffer(string id, IServerStreamWriter<T> streamWriter, CancellationToken cancellationToken, ClaimsPrincipal user)
    {
        Id = id;
        this.streamWriter = streamWriter;
        this.user = user;

        // Linked so that either the call's own token or Cancel stops the reader loop.
        cancellationSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        messageBuffer = Channel.CreateUnbounded<T>();
    }

    public void Cancel()
    {
        // A second Cancel throws rather than being ignored.
        ThrowIfCanceled();

        cancellationSource.Cancel();
    }

    /// <summary>
    /// Messages are queued only for users the list matches; the rest are dropped silently. The
    /// channel is unbounded, so the write completes without waiting for the reader, and errors
    /// reach the caller.
    /// </summary>
    public void SendMessageIfAuthorized(T message, AccessControlList acl)
    {
        ThrowIfCanceled();

        if (acl.IsMatch(user))
        {
            messageBuffer.Writer.TryWrite(message);
        }
    }

    public async Task AwaitMessagesAsync()
    {
        while (!cancellationSource.IsCancellationRequested)
        {
            // If cancellation fires while waiting, ReadAsync throws OperationCanceledException, so
            // the loop also ends by exception, not only through the while test.
            var message = await messageBuffer.Reader.ReadAsync(cancellationSource.Token);

            // A message read just as cancellation fires is dropped, not written to a stream that
            // is shutting down.
            if(cancellationSource.IsCancellationRequested)
            {
                break;
            }

            await streamWriter.WriteAsync(message);
        }
    }

    private void ThrowIfCanceled() 
    {
        if(cancellationSource.IsCancellationRequested)
        {
            throw new TaskCanceledException("ThrowIfCanceled: awaiter has been canceled");
        }
    }
}
