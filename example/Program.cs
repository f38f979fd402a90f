// Example: dotnet run --project example -- <system> <clientId> <code> [<pilot> <vote> <gid>]...
// Signs in through EndpointHelper, forwards each pilot's vote and prints the log.
using GlobalLib;
using LoggerLib.Helpers;
using Systems.Helpers;

string logPath = Path.Combine(Path.GetTempPath(), $"backend-example-{Guid.NewGuid():N}.log");
IEndpointHelper endpointHelper = new EndpointHelper(new LoggerHelper(logPath));
JALVIRELSystems system = new JALVIRELSystems() { SystemName = Enum.Parse<SystemsNames>(args[0], true) };

SystemAuth auth = await endpointHelper.systemAuthorization(system, args[1], args[2]);
Console.WriteLine($"Response: {auth.Response}\nToken: {auth.Token}\nSocketAuth: {auth.SocketAuth}\nClientId: {auth.ClientId}");

if (auth.Response == "ok")
{
    int sent = 0;
    for (int i = 3; i + 2 < args.Length; i += 3, sent++)
        endpointHelper.sendDataToSystem(system, int.Parse(args[i]), args[i + 1], args[i + 2]);

    // Votes are sent in the background: wait, ten seconds at most, until each has logged its line.
    for (int waited = 0; waited < 100 && (File.Exists(logPath) ? File.ReadAllLines(logPath).Length : 0) < sent; waited++)
        await Task.Delay(100);
}

if (File.Exists(logPath))
    Console.Write(File.ReadAllText(logPath));
