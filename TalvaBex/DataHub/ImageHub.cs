/*
 * Serves the latest sample as a PNG image over HTTP on localhost at the configured port. Start
 * opens an HttpListener and queues a pool loop that blocks on GetContext and hands each request to
 * its own pool work item. That work item renders the package last stored by ProcessPackage through
 * the hub helper. Stop halts the listener, which ends the loop through IsListening or an exception
 * from the pending GetContext.
 */
using System;
using System.Net;
using System.Threading;

using TalvaBex.Helpers;
using TalvaBex.Settings;

namespace TalvaBex.DataHub
{
    public class ImageHub : AHub
    {
        #region Properties
        private const string CONTENT_TYPE = "image/png";
        private HttpListener Listener { get; set; }
        private int Port { get; set; }
        /// <summary>
        /// HttpListener prefixes must end with a slash.
        /// </summary>
        private string Url { get => $"http://localhost:{Port}/"; }
        private HubHelper hubHelper = new HubHelper();
        #endregion

        #region Ctor
        public ImageHub()
        {
            Port = GlobalVariables.ApplicationSettings.Hub.ImagePort;
        }
        #endregion

        #region Overrides
        public override void Start(DateTime start)
        {
            // Create a Http server and start listening for incoming connections
            Listener = new HttpListener();
            Listener.Prefixes.Add(Url);
            Listener.Start();

            // Handle the requests
            ThreadPool.QueueUserWorkItem((o) =>
            {
                try
                {
                    // The loop ends when Stop clears IsListening or when GetContext throws one of
                    // the exceptions caught below.
                    while (Listener.IsListening)
                    {
                        // GetContext runs on the loop thread and its context is passed in as
                        // state. The loop can then wait for the next request while this one is
                        // being answered.
                        ThreadPool.QueueUserWorkItem((c) =>
                        {
                            var context = c as HttpListenerContext;
                            try
                            {
                                byte[] buf = hubHelper.GetPng(CurrentDataSample);
                                // When no image is available, the response closes with no body.
                                if (buf != null)
                                {
                                    // Set the ContentType
                                    context.Response.Headers[HttpResponseHeader.ContentType] = CONTENT_TYPE;
                                    // Set the contentLength
                                    context.Response.ContentLength64 = buf.Length;
                                    // Write the data using the OutputStream of the HttpListenerResponse
                                    context.Response.OutputStream.Write(buf, 0, buf.Length);
                                }
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.Message);
                            }
                            finally
                            {
                                // Closing the output stream completes the response. It is done in
                                // finally, so the client still gets an answer when rendering
                                // throws.
                                context.Response.OutputStream.Close();
                            }
                        }, Listener.GetContext());
                    }
                }
                catch (HttpListenerException)
                {
                    // Error 995 is the aborted-operation error raised when the listener stops. The
                    // loop ends whatever the error code.
                }
                catch (ObjectDisposedException ex)
                {
                    Console.WriteLine(ex.Message);
                }
                catch (InvalidOperationException ex)
                {
                    Console.WriteLine(ex.Message);
                }
            });
        }

        public override void Stop()
        {
            // This check lets Stop be called before Start or more than once.
            if (Listener != null && Listener.IsListening)
            {
                Listener.Stop();
            }
        }
        #endregion
    }
}
