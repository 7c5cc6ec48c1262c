// Stand-in for the mail server that MessageSender sends through: an SMTP server on this
// machine (the SmtpServer package) that asks for AUTH and keeps each message it receives as a
// .eml file in a folder.
using System;
using System.Buffers;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using SmtpServer;
using SmtpServer.Authentication;
using SmtpServer.Protocol;
using SmtpServer.Storage;

namespace Oblatec.Stubs
{
    public sealed class SmtpStandIn : IDisposable
    {
        private readonly SmtpServer.SmtpServer _server;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        public SmtpStandIn(int port, string username, string password, string folder)
        {
            Directory.CreateDirectory(folder);
            var options = new SmtpServerOptionsBuilder()
                .ServerName("localhost")
                .Endpoint(e => e.Endpoint(new IPEndPoint(IPAddress.Loopback, port)).AllowUnsecureAuthentication(true).AuthenticationRequired(true))
                .Build();
            var services = new SmtpServer.ComponentModel.ServiceProvider();
            services.Add(new DelegatingUserAuthenticator((user, pass) => user == username && pass == password));
            services.Add(new FolderStore(folder));
            _server = new SmtpServer.SmtpServer(options, services);
            _server.StartAsync(_stop.Token);
        }

        public void Dispose()
        {
            _stop.Cancel();
        }

        private class FolderStore : MessageStore
        {
            private readonly string _folder;

            public FolderStore(string folder)
            {
                _folder = folder;
            }

            public override async Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
            {
                // Unlike a real mail server, which delivers each message on, this one only writes
                // the raw message to a .eml file named by UTC ticks and answers Ok.
                await File.WriteAllBytesAsync(Path.Combine(_folder, DateTime.UtcNow.Ticks + ".eml"), buffer.ToArray(), cancellationToken);
                return SmtpResponse.Ok;
            }
        }
    }
}
