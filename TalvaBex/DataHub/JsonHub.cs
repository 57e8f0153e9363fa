/*
 * Serves the current data sample as JSON over HTTP on a localhost port taken from the application
 * settings. Start opens an HttpListener and runs an accept loop on a thread-pool item; each
 * request then gets its own pool item, which writes hubHelper.GetJson(CurrentDataSample) and
 * closes the response. Stop stops the listener and clears isStarted so that Start can run again.
 */
using TalvaBex.Helpers;
using System;
using System.Net;
using System.Threading;

namespace TalvaBex.DataHub
{
    public class JsonHub : AHub
    {
        private const string CONTENT_TYPE = "application/json";

        private bool isStarted = false;
        private readonly HubHelper hubHelper = new();
        private HttpListener Listener { get; set; }
        private int Port { get; set; }

        /// <summary>
        /// HttpListener requires each prefix to end with a slash.
        /// </summary>
        private string Url => $"http://localhost:{Port}/";

        public JsonHub()
            :base()
        {
            // Port is read only here, so a changed setting takes effect only in a new instance.
            Port = GlobalVariables.ApplicationSettings.Hub.JsonPort;
        }
        public override void Start(DateTime start)
        {
            // A second Start while running is ignored; Stop clears the flag only if the listener
            // was listening.
            if (isStarted) return;
            Listener = new HttpListener();
            Listener.Prefixes.Add(Url);
            Listener.Start();
            isStarted = true;
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    // The loop ends when the listener stops, through an exception from GetContext
                    // caught below.
                    while (Listener.IsListening)
                    {
                        // GetContext blocks on the accept thread until a request arrives, and the
                        // context is then handled on its own work item so that one reply does not
                        // hold up the next accept.
                        ThreadPool.QueueUserWorkItem(c =>
                        {
                            HttpListenerContext context = c as HttpListenerContext;
                            try
                            {
                                byte[] buf = Array.Empty<byte>();
                                try
                                {
                                    buf = hubHelper.GetJson(CurrentDataSample);
                                    // A null result skips the body, but the finally still closes
                                    // the response, so the client gets a reply with no content.
                                    if (buf != null)
                                    {
                                        context.Response.Headers[HttpResponseHeader.ContentType] = CONTENT_TYPE;
                                        context.Response.ContentLength64 = buf.Length;
                                        context.Response.OutputStream.Write(buf, 0, buf.Length);
                                    }
                                }
                                catch (Exception e) { Console.WriteLine("JSON hub exception " + e.Message); }
                            }
                            finally
                            {
                                context.Response.OutputStream.Close();
                            }
                        }, Listener.GetContext());
                    }
                }
                catch (HttpListenerException e)
                {
                    Console.WriteLine($"JSON hub HttpListerner exception {e.Message}, error code {e.ErrorCode}");
                }
                catch (ObjectDisposedException e) { Console.WriteLine("JSON hub exception " + e.Message); }
                catch (InvalidOperationException e) { Console.WriteLine("JSON hub exception " + e.Message); }
            });
        }

        public override void Stop()
        {
            if (Listener != null && Listener.IsListening)
            {
                Listener.Stop();
                isStarted = false;
            }
        }
    }
}
