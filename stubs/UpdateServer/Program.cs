// Stand-in for the update server: dotnet run --project stubs/UpdateServer -- <prefix> <releases-folder>
using UpdateServer;

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: UpdateServer <prefix, e.g. http://127.0.0.1:8080/> <releases-folder>");
    return 2;
}
using var server = new ReleaseServer(args[0], args[1]);
Console.WriteLine($"Serving {args[1]} at {args[0]} (Ctrl+C stops)");
await Task.Delay(Timeout.Infinite);
return 0;
