// The engine's part for one run: builds the app object for the app type given, runs the player loop,
// hands each typed line to the program and ends when standard input ends.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Echo;
using UnityEngine;

internal static class Program
{
    private static int Main(string[] args)
    {
        string appName = args.Length > 0 ? args[0] : "explore";
        if (!Enum.TryParse(appName, true, out EchoAppType appType) || appType == EchoAppType.UNKNOWN)
        {
            Console.Error.WriteLine($"Unknown app type '{appName}'. Use one of: explore, guide, create, my_echo.");
            return 2;
        }

        EngineLoop.Reset();
        var appObject = new GameObject("EchoApp");
        appObject.SetActive(false);
        EngineLoop.SetSerializedField(appObject.AddComponent<EchoApp>(), "_appType", appType);
        appObject.SetActive(true);
        EngineLoop.Step();

        string[] systems = appObject.GetComponentsInChildren<EchoSystem>().Select(s => s.GetType().Name).ToArray();
        Console.WriteLine($"{EchoApp.GetAppType()} app is running with {systems.Length} systems{(systems.Length > 0 ? ": " + string.Join(", ", systems) : "")}.");

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!lines.IsCompleted)
        {
            if (lines.TryTake(out string line, 15))
            {
                Console.WriteLine($"(no screen takes typed input yet: '{line}')");
            }

            EngineLoop.Step();
        }

        UnityEngine.Object.Destroy(appObject);
        EngineLoop.Step();
        Console.WriteLine($"Input ended after {Time.time:F2} s; the app closed.");
        return 0;
    }
}
