// Stand-in for the game server: the console entry that runs it alone.
using System;
using System.IO;
using System.Threading;

public static class ServerMain
{
    /// <summary>Serves on the port of the first argument (else $SERVER_PORT, else 8765) from data/ beside the binary.</summary>
    public static void Main(string[] args)
    {
        int port;
        if (args.Length == 0 || !int.TryParse(args[0], out port))
        {
            if (!int.TryParse(Environment.GetEnvironmentVariable("SERVER_PORT"), out port))
                port = 8765;
        }
        var server = new GameServer(Path.Combine(AppContext.BaseDirectory, "data"));
        server.Start(port);
        Console.WriteLine(server.Url);
        Thread.Sleep(Timeout.Infinite);
    }
}
