// Stand-in for a SQL Server instance and the SQL Server Browser service: TDS on 127.0.0.1:PORT,
// the instance look-up on 127.0.0.1 UDP 1434. Usage: mono SqlServer.exe PORT DATADIR
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port;
            if (args.Length != 2 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: mono SqlServer.exe PORT DATADIR");
                return 2;
            }
            string dataDir = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(dataDir);
            new Thread(() => Browser(port)) { IsBackground = true }.Start();

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SqlServer: listening on 127.0.0.1:" + port + ", databases in " + dataDir);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() =>
                {
                    try
                    {
                        using (client) new Session(client.GetStream(), dataDir).Run();
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("SqlServer: connection ended: " + e.Message);
                    }
                }) { IsBackground = true }.Start();
            }
        }

        /// <summary>Answers instance look-ups (0x04 + name, or 0x02/0x03 for all) with this server's TCP port.</summary>
        static void Browser(int port)
        {
            UdpClient udp;
            try
            {
                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
            }
            catch (SocketException e)
            {
                Console.WriteLine("SqlServer: no instance look-up, UDP 1434 not bound: " + e.Message);
                return;
            }
            while (true)
            {
                IPEndPoint from = null;
                byte[] request = udp.Receive(ref from);
                if (request.Length == 0) continue;
                string instance;
                if (request[0] == 0x04)
                    instance = Encoding.ASCII.GetString(request, 1, request.Length - 1).TrimEnd('\0');
                else if (request[0] == 0x02 || request[0] == 0x03)
                    instance = "MSSQLSERVER";
                else
                    continue;
                // Any requested instance name gets this port and a fixed version, unlike the SQL
                // Server Browser, which answers only for instances it has.
                byte[] text = Encoding.ASCII.GetBytes("ServerName;" + Environment.MachineName + ";InstanceName;" + instance
                    + ";IsClustered;No;Version;15.0.2000.5;tcp;" + port + ";;");
                var reply = new byte[text.Length + 3];
                reply[0] = 0x05;
                reply[1] = (byte)text.Length;
                reply[2] = (byte)(text.Length >> 8);
                Buffer.BlockCopy(text, 0, reply, 3, text.Length);
                udp.Send(reply, reply.Length, from);
            }
        }
    }
}
