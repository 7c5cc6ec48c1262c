// Stand-in for the SMS gateway that MessageSender posts to: an HTTP listener on this machine
// that takes the form post (From, To, Body) and keeps each text as a .txt file in a folder.
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Oblatec.Stubs
{
    public sealed class SmsGatewayStandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _folder;

        /// <summary>
        /// The prefix is the address to post to, e.g. "http://127.0.0.1:5080/sms/".
        /// </summary>
        public SmsGatewayStandIn(string prefix, string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Task.Run(Receive);
        }

        private async Task Receive()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }

                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = await reader.ReadToEndAsync();
                var form = body.Split('&').Select(p => p.Split('=', 2)).ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");

                var text = $"From: {form.GetValueOrDefault("From")}\nTo: {form.GetValueOrDefault("To")}\n\n{form.GetValueOrDefault("Body")}\n";
                await File.WriteAllTextAsync(Path.Combine(_folder, DateTime.UtcNow.Ticks + ".txt"), text);

                context.Response.StatusCode = 201;
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
