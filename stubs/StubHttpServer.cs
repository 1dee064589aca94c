// Base of the server stand-ins: an HttpListener on 127.0.0.1 at a free port, answering JSON.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Stubs
{
    public abstract class StubHttpServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public int Port { get; }
        public string Url => "http://127.0.0.1:" + Port + "/";

        protected StubHttpServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception) when (!listener.IsListening)
                {
                    return;
                }
                _ = Task.Run(async () =>
                {
                    try
                    {
                        await Handle(context);
                    }
                    catch (Exception e)
                    {
                        Reply(context, 500, "{\"error\":" + System.Text.Json.JsonSerializer.Serialize(e.Message) + "}");
                    }
                });
            }
        }

        protected abstract Task Handle(HttpListenerContext context);

        protected static string Body(HttpListenerRequest request)
        {
            using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
            return reader.ReadToEnd();
        }

        protected static void Reply(HttpListenerContext context, int status, string json)
        {
            var bytes = Encoding.UTF8.GetBytes(json);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }

        public void Dispose() => listener.Close();
    }
}
