// Stand-in for the booking server, written from the add-in's calls: the command line that starts
// BookingServer and keeps it running until stdin closes or Ctrl+C.
namespace QuabeLio.Server
{
    using System;
    using System.IO;

    /// <summary>
    /// <c>QuabeLio.Server.exe &lt;port&gt; [seed.json]</c>; the seed defaults to the seed.json beside the program.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: QuabeLio.Server.exe <port> [seed.json]");
                return 2;
            }
            var seed = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");

            using (var server = new BookingServer(port, seed))
            {
                server.Start();
                Console.WriteLine("Booking server stand-in on http://127.0.0.1:{0}/ with {1}; close stdin or press Ctrl+C to stop.", port, seed);

                // Plain reads of the stdin stream leave the terminal as it is, so Ctrl+C stays SIGINT.
                using (var stdin = Console.OpenStandardInput())
                {
                    var buffer = new byte[256];
                    while (stdin.Read(buffer, 0, buffer.Length) > 0)
                    {
                    }
                }
            }
            return 0;
        }
    }
}
