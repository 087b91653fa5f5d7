// Stand-in for the hub: a console program. See HubServer.
using System;
using System.Linq;
using System.Threading;

namespace Hub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 9100;
            int[] devices = { 1, 10, 20, 30, 40, 60, 70, 80, 110, 120, 130 };
            string direct = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--devices": devices = args[i + 1].Split(',').Select(int.Parse).ToArray(); break;
                    case "--direct": direct = args[i + 1]; break;
                }
            }
            using var hub = new HubServer(port, devices, direct);
            hub.Log += line => Console.WriteLine(line);
            hub.Start();
            Console.WriteLine("hub listening on 127.0.0.1:" + hub.Port + (direct == null ? " (hub mode)" : " (direct " + direct + ")")
                + ", devices " + string.Join(",", devices) + ", serial number " + hub.SerialNumber
                + ", discovery name " + hub.SystemName + " MAC " + HubServer.Hex(hub.MacAddress).Replace(' ', ':'));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Trim().Split(' ', 2);
                if (parts.Length == 2 && int.TryParse(parts[0], out int id)) hub.Push(id, HubServer.ParseHex(parts[1]));
            }
            // Without a console the hub runs until it is stopped.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
