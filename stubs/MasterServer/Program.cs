// Stand-in for CraftStudio's master server, a sign-in and server list service that can't be had here.
using System;
using System.Threading;

namespace MasterServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            MasterServer master = new MasterServer(args.Length > 0 ? int.Parse(args[0]) : 80);
            master.Start();
            Console.WriteLine("{0} - Master server stand-in listening on port {1} and on HTTP", DateTime.Now, MasterServer.Port);
            while (true)
            {
                master.Tick();
                Thread.Sleep(1);
            }
        }
    }
}
