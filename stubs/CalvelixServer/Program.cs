// Stand-in for the CALVELIX Block TCP socket service, which can't be had here.
// It is not the real server: it speaks just what QSSTCPClient expects, worked out from
// that code (version packet, acknowledgement with sentinels and key count, key table,
// key selection), and answers any other command with the same command and message,
// compressed when that is shorter and encrypted when the request was. It reads its
// keys from keys.txt in its folder, listens on 127.0.0.1 at the port given on its
// command line, serves one connection at a time, and stops on Ctrl+C.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace LorroZo.Sockets.Stubs
{
    public static class CalvelixServer
    {
        private const string START_SENTINEL = "{#S#";
        private const string END_SENTINEL = "#E#}";
        private const string KEY_VERSION = "000001";
        private const string MODE = "STANDIN";
        private const string SERVER_VERSION = "0100";
        private const string SERVER_VERSION_INFO = "CALVELIX Block TCP socket service (stand-in)";

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string[] keys = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "keys.txt"));
            for (int i = 0; i < keys.Length; i++)
            {
                modGlobal.Process_Key_File("02", i == 0 ? "01" : "02", keys[i]);
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1:" + port + " with " + keys.Length + " keys");
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    Console.WriteLine("Client connected");
                    try
                    {
                        Serve(client.GetStream(), keys.Length);
                    }
                    catch (IOException ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                    Console.WriteLine("Client closed");
                }
            }
        }

        private static void Serve(NetworkStream stream, int numKeys)
        {
            // A new session: no sentinels and no session keys yet
            modGlobal.GlobalSocketKeys = new GlobalObjects.TCPSocketKeys();
            modGlobal.GlobalSocketKeys.NumKeys = numKeys;

            Send(stream, new TELTANORCommandInfo("QCC", "CALVELIX", "VERSION", "01", "01", "00",
                SERVER_VERSION + SERVER_VERSION_INFO, false, false), false, false);

            byte[] buffer = new byte[TELTANORDataPacketBase.DEFAULT_PACKET_SIZE];
            int count = stream.Read(buffer, 0, buffer.Length);
            if (count == 0)
            {
                return;
            }
            var reply = new TELTANORCommandInfo(modGlobal.ByteArrayToString(buffer[..count]));
            Console.WriteLine("Session reply: " + Strings.Trim(reply.Message));

            // The acknowledgement, laid out as QSSTCPClient.ProcessFirstResponse reads it
            string ack = string.Empty;
            foreach (char c in START_SENTINEL + END_SENTINEL)
            {
                ack += c + "-";
            }
            ack += KEY_VERSION + numKeys.ToString().PadLeft(4, '0') + MODE.PadRight(16) + SERVER_VERSION + SERVER_VERSION_INFO.PadRight(47);
            TELTANORCommandInfo acknowledgement = Reply(reply, reply.OPT, ack);
            acknowledgement.Status = "01";
            Send(stream, acknowledgement, false, false);

            // From here on every packet is framed with the sentinels
            modGlobal.GlobalSocketKeys.StartSentinel = START_SENTINEL;
            modGlobal.GlobalSocketKeys.EndSentinel = END_SENTINEL;

            string received = string.Empty;
            while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                received += modGlobal.ByteArrayToString(buffer[..count]);
                int end;
                while ((end = received.IndexOf(END_SENTINEL, StringComparison.Ordinal)) >= 0)
                {
                    Answer(stream, new TELTANORCommandInfo(received.Substring(0, end + END_SENTINEL.Length)));
                    received = received.Substring(end + END_SENTINEL.Length);
                }
            }
        }

        private static void Answer(NetworkStream stream, TELTANORCommandInfo request)
        {
            Console.WriteLine("Command " + request.Cmd + " option " + request.OPT + (request.Encrypt == "Y" ? " (encrypted)" : "") + ": " + request.Message);

            if (request.Cmd == "02" && request.OPT == "01")
            {
                // Key-file request: the key table, then its end
                foreach (var key in modGlobal.EncryptionKeys)
                {
                    bool first = key.Key == 1;
                    Send(stream, Reply(request, first ? "01" : "02", Strings.Left(key.Value, first ? 10 : 8)), false, false);
                }
                Send(stream, Reply(request, "03", " "), false, false);
            }
            else if (request.Cmd == "02" && request.OPT == "02")
            {
                // Key index request: offsets that lead both sides to the same two keys
                modGlobal.GlobalSocketKeys.KeyIndex1 = Conversions.ToInteger(Strings.Mid(request.Message, 1, 4));
                modGlobal.GlobalSocketKeys.KeyIndex2 = Conversions.ToInteger(Strings.Mid(request.Message, 5, 4));
                int offset1 = Offset(modGlobal.GlobalSocketKeys.KeyIndex1);
                int offset2 = Offset(modGlobal.GlobalSocketKeys.KeyIndex2);
                modGlobal.SetKey(offset1, offset2);
                Send(stream, Reply(request, "04", offset1.ToString().PadLeft(4, '0') + offset2.ToString().PadLeft(4, '0')), false, false);
            }
            else
            {
                Send(stream, Reply(request, request.OPT, request.Message), true, request.Encrypt == "Y");
            }
        }

        // An offset that modGlobal.SetKey's arithmetic turns into an existing key for this key index
        private static int Offset(int keyIndex)
        {
            int numKeys = modGlobal.GlobalSocketKeys.NumKeys;
            int offset;
            do
            {
                offset = Random.Shared.Next(numKeys);
            }
            while ((offset + keyIndex) % numKeys == 0);
            return offset;
        }

        private static TELTANORCommandInfo Reply(TELTANORCommandInfo request, string opt, string msg)
        {
            return new TELTANORCommandInfo(request.Task_App, request.Task_Module, request.Task_Task, request.Cmd, opt, "00", msg, false, false);
        }

        private static void Send(NetworkStream stream, TELTANORCommandInfo info, bool compress, bool encrypt)
        {
            string length = string.Empty;
            string packed = compress ? modGlobal.Compress(info.Message, ref length) : info.Message;
            info.CompressData = "N";
            if (packed.Length < info.Message.Length)
            {
                info.Message = packed;
                info.CompressedLength = length;
                info.CompressData = "Y";
            }

            string encrypted = string.Empty;
            if (encrypt && modGlobal.EncryptString(info.Message, ref encrypted, modGlobal.GlobalSocketKeys.KeyString1, modGlobal.GlobalSocketKeys.KeyString2) == 0)
            {
                info.Message = encrypted;
                info.Encrypt = "Y";
            }

            byte[] bytes = modGlobal.StringToByteArrayASCII(info.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
