/*
 * Hosts a payment page in a web view and inspects every HTTP response the page receives. Only
 * responses with a non-zero content length and a JSON content type are read. Their bytes are
 * decoded as UTF-8, then a body mentioning payment_intent is deserialized into Response. A body
 * equal to {"completed":true}, ignoring whitespace, sets IsPurchaseCompleted and closes the dialog
 * after a pause.
 */
using static PelroLor.Downloader.App.Services.PaymentService;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace PelroLor.Downloader.App.UserControls
{
    public class PurchaseDialog : WebViewDialog
    {
        /// <summary>
        /// Milliseconds passed to Task.Delay, so the dialog stays open 5 seconds after completion
        /// is detected.
        /// </summary>
        private const int SUCCESS_DELAY = 5000;
        public bool IsPurchaseCompleted { get; private set; }
        public PaymentResponse Response { get; private set; }

        public PurchaseDialog(string paymentLink)
        {
            DialogTitle = "Purchase License";
            SetUrl(paymentLink);
        }

        /// <summary>
        /// Async void because the constructor cannot await. The CoreWebView2 must be initialized
        /// before its event can be subscribed, and the handler is attached before navigation so the
        /// first responses are seen.
        /// </summary>
        private async void SetUrl(string url)
        {
            await WebView.EnsureCoreWebView2Async();
            WebView.CoreWebView2.WebResourceResponseReceived += CoreWebView2_WebResourceResponseReceived;
            WebView.Source = new Uri(url);
        }

        private async void CoreWebView2_WebResourceResponseReceived(CoreWebView2 sender, CoreWebView2WebResourceResponseReceivedEventArgs args)
        {
            if (IsJsonResponse(args.Response.Headers))
            {
                var rawData = await ReadResponseContent(args.Response);
                if (rawData.Length > 0)
                {
                    var jsonContent = System.Text.Encoding.UTF8.GetString(rawData);
                    // Each later response containing payment_intent replaces Response, so the last
                    // one wins.
                    if (jsonContent.Contains("payment_intent"))
                    {
                        Response = JsonConvert.DeserializeObject<PaymentResponse>(jsonContent);
                    }
                    else if (Regex.Replace(jsonContent, @"\s+", "").Equals("{\"completed\":true}"))
                    {
                        // Whitespace is stripped first, so { "completed": true } also matches, but
                        // any extra field does not.
                        IsPurchaseCompleted = true;
                        await Task.Delay(SUCCESS_DELAY);
                        Hide();
                    }
                }
            }
        }

        private async Task<byte[]> ReadResponseContent(CoreWebView2WebResourceResponseView response)
        {
            var content = await response.GetContentAsync();
            // The buffer is sized from the content stream and filled in a single load from
            // position 0.
            var bytes = new byte[content.Size];
            using (var reader = new Windows.Storage.Streams.DataReader(content.GetInputStreamAt(0)))
            {
                await reader.LoadAsync((uint)content.Size);
                reader.ReadBytes(bytes);
            }

            return bytes;
        }

        private bool IsJsonResponse(CoreWebView2HttpResponseHeaders headers)
        {
            // Responses lacking a content-length header are skipped even when they are JSON.
            return headers.Contains("content-length")
                && headers.GetHeader("content-length").Equals("0") is false
                && headers.Contains("content-type")
                && headers.GetHeader("content-type").Contains("json");
        }
    }
}
