// Starts the stand-ins for the outside servers of MessageSender on this machine: SMTP on
// 127.0.0.1:2525 (user "oblatec@localhost", the sender's mail address, password "oblatec") and
// the SMS gateway on http://127.0.0.1:5080/sms/. What they receive is written to the folder
// given as the first argument (default "outbox").
using System;
using System.IO;
using System.Threading;

namespace Oblatec.Stubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var folder = Path.GetFullPath(args.Length > 0 ? args[0] : "outbox");
            using (new SmtpStandIn(2525, "oblatec@localhost", "oblatec", folder))
            using (new SmsGatewayStandIn("http://127.0.0.1:5080/sms/", folder))
            {
                Console.WriteLine("SMTP on 127.0.0.1:2525, SMS gateway on http://127.0.0.1:5080/sms/, messages in " + folder);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
