using System;
using System.IO;

/// <summary>
/// dotnet run --project example -- [--level N] [--data DIR] &lt; commands
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        int level = 0;
        string data = Path.Combine(Path.GetTempPath(), "game-data");
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--level")
                level = int.Parse(args[i + 1]);
            else if (args[i] == "--data")
                data = args[i + 1];
        }
        new Host(level, data, Console.Out).Run(Console.In);
    }
}
