// A client application of LorroZo.Sockets: connects to a CALVELIX Block TCP socket
// service, prints each event of the client, sends one encrypted command with the
// message given once the key exchange has ended, and prints the server's answer.
// Usage: ClientExample <host> <port> <message>
using System;
using System.Threading;
using LorroZo.Sockets;

namespace ClientExample
{
    public static class Program
    {
        private const string COMMAND = "05";

        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.WriteLine("Usage: ClientExample <host> <port> <message>");
                return 2;
            }

            var keysAgreed = new ManualResetEventSlim();
            var answered = new ManualResetEventSlim();
            var client = new QSSTCPClient();
            client.ClientStatusUpdate += (sender, msg) => Console.WriteLine("Status: " + msg);
            client.DataSent += (sender, packet) => Console.WriteLine("Sent: " + Describe(packet));
            client.DataReceived += (sender, packet) =>
            {
                Console.WriteLine("Received: " + Describe(packet));
                if (packet.Cmd == COMMAND)
                {
                    answered.Set();
                }
            };
            client.ClientSocketError += (sender, error) => Console.WriteLine("Socket error: " + error.Message);
            client.ClientConnected += (sender, keys) =>
            {
                Console.WriteLine("Connected: server version " + keys.SERVER_VERSION + ", socket keys " + keys.ToString());
                if (!sender.ProcessEncryptionKeys)
                {
                    keysAgreed.Set();
                }
            };
            client.ClientDisconnected += (sender, msg) => Console.WriteLine("Disconnected: " + msg);

            int rc = 1;
            if (client.Connect(args[0], int.Parse(args[1]), null).Length == 0)
            {
                Console.WriteLine("Failed: could not connect to " + args[0] + ":" + args[1]);
            }
            else if (!keysAgreed.Wait(TimeSpan.FromSeconds(5)))
            {
                Console.WriteLine("Failed: the key exchange did not end within 5 seconds");
            }
            else
            {
                client.SendToServer(new TELTANORCommandPacket(TELTANORDataPacketBase.TELTANORPacketTypes.ApplicationCommand,
                    "QCC", "QCC", "EXAMPLE", COMMAND, "01", "", args[2], true, false));
                if (answered.Wait(TimeSpan.FromSeconds(5)))
                {
                    rc = 0;
                }
                else
                {
                    Console.WriteLine("Failed: no answer within 5 seconds");
                }
            }

            client.StopListening();
            client.StopProcessing();
            client.ClientSocket?.Close();
            return rc;
        }

        private static string Describe(TELTANORCommandPacket packet)
        {
            return "command " + packet.Cmd + " option " + packet.Opt + " status " + packet.Status + " message \"" + packet.Message + "\"";
        }
    }
}
