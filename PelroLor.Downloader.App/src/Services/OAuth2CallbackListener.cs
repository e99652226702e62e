/*
 * Runs a one-shot local HTTP listener that waits for a browser redirect to the callback address,
 * answers it with a plain-text confirmation page and returns the full requested URL to the caller.
 * AwaitCallbackAsync creates the cancellation source that Cancel reads, so Cancel only has an
 * effect while a wait is in progress.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace PelroLor.Downloader.App.Services
{
    public class OAuth2CallbackListener
    {
        private int ListenPort;
        private int TimeoutSeconds;
        private CancellationTokenSource InProgress;

        public OAuth2CallbackListener(int port, int timeout)
        {
            ListenPort = port;
            TimeoutSeconds = timeout;
        }

        public string GetCallbackUrl()
        {
            return $"http://localhost:{ListenPort}/";
        }

        public async Task<Uri> AwaitCallbackAsync()
        {
            // Each call gets a fresh source, and the finally block clears it again, so a Cancel
            // issued after the wait has ended does nothing.
            InProgress = new();
            using var listener = new HttpListener();

            listener.Prefixes.Add(GetCallbackUrl());
            listener.Start();

            try
            {
                // Only the first incoming request is handled, bounded by the timeout in seconds; a
                // Cancel during the wait lands in the catch below and the method returns null.
                var context = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(TimeoutSeconds), InProgress.Token);

                using var response = context.Response;

                WriteResponse(response);

                // This URL includes the query string, which is where the redirect's parameters
                // arrive.
                return context.Request.Url;
            }
            catch (TaskCanceledException)
            {
            }
            finally
            {
                InProgress = null;
            }

            return null;
        }

        public void Cancel()
        {
            InProgress?.Cancel();
        }

        private void WriteResponse(HttpListenerResponse response)
        {
            response.StatusCode = 200;
            response.StatusDescription = HttpStatusCode.OK.ToString();
            response.ContentType = "text/plain";

            var responseBytes = Encoding.UTF8.GetBytes("Authentication complete, you may now close this window.");
            response.ContentLength64 = responseBytes.Length;

            using var output = response.OutputStream;
            output.Write(responseBytes, 0, responseBytes.Length);
        }
    }
}
