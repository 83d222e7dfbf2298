// Starts the Bynder API stand-in: dotnet run --project stubs/BynderApi -- <data file> <prefix>
using System;
using System.Threading;
using BynderApi;

using (var server = new BynderApiServer(args[0], args[1]))
{
    server.Start();
    Console.WriteLine("Bynder API stand-in listening on " + args[1]);
    Thread.Sleep(Timeout.Infinite);
}
