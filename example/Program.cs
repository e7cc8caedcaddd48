using System;

/// <summary>
/// Starts the game on the engine stand-in and reads the player's commands, one a line. The first
/// argument, when given, is the folder for the save and the settings.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Console.WriteLine("Started. Commands: " + GameHost.Commands);
        var host = new GameHost(args.Length > 0 ? args[0] : null, Console.Out);
        string line;
        while (host.Running && (line = Console.ReadLine()) != null)
            host.Run(line);
        if (host.Running) host.Run("quit");
    }
}
