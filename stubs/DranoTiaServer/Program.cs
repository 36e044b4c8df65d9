// Stand-in for the DranoTia server (see DranoTiaServer.cs): starts it on a loopback prefix and runs until killed.
using System;
using System.IO;
using System.Threading;

namespace DranoTia.StandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string session = null, prefix = "http://127.0.0.1:8088/";
            bool foreignKey = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--prefix" && i + 1 < args.Length) prefix = args[++i];
                else if (args[i] == "--foreign-key") foreignKey = true;
                else session = args[i];
            }
            if (session == null)
            {
                Console.Error.WriteLine("usage: DranoTiaServer.exe <session.json> [--prefix http://127.0.0.1:8088/] [--foreign-key]");
                return 2;
            }
            var server = new DranoTiaServer(File.ReadAllText(session), foreignKey, Console.Out);
            server.Start(prefix);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
