// Stand-in for the access-control system: serves the library's XML API from a data file on port 80
// of a loopback address until stopped.
using System;
using System.Threading;

namespace AccessControlSystem
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: AccessControlSystem ADDRESS DATAFILE");
                Environment.Exit(2);
            }

            new AccessControlServer(args[0], args[1]).Start();
            Console.WriteLine($"Access-control system stand-in listening on http://{args[0]}:80/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
