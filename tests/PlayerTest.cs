using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>Starts the player as the start does, against a server stand-in of its own on a free
/// loopback port, with saved settings in a file of its own.</summary>
public abstract class PlayerTest : IDisposable
{
    protected readonly GameServer Server;
    protected readonly StringWriter Log = new StringWriter();
    readonly string _prefs = Path.GetTempFileName();
    readonly TextWriter _stderr = Console.Error;

    static Dictionary<FieldInfo, object> Launch;

    /// <summary>The game's static values as they are at launch, taken before any test runs.</summary>
    [ModuleInitializer]
    internal static void TakeLaunchValues()
    {
        Launch = typeof(GlobalData).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
            .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly))
            .Where(f => !f.IsInitOnly && !f.IsLiteral).ToDictionary(f => f, f => f.GetValue(null));
    }

    protected PlayerTest()
    {
        Host.Reset();
        Debug.Out = Log;
        Console.SetError(Log);
        Environment.SetEnvironmentVariable("UNITY_PREFS", _prefs);
        PlayerPrefs.Reload();
        // Each player starts as a new process would, with the game's static values as they were at launch.
        foreach (var field in Launch) field.Key.SetValue(null, field.Value);
        Server = new GameServer(Path.Combine(AppContext.BaseDirectory, "data"));
        Server.Start(0);
    }

    protected void Boot(bool mobile, string webHash = "hash_tester")
    {
        Program.Boot(mobile, Server.Url, webHash);
        // On the web the player is known once the menu's first UserInfo has run, 10 s after the start.
        if (!mobile) Host.Run(10.5f);
    }

    /// <summary>Runs the start's commands, as a script fed to it would.</summary>
    protected string Do(params string[] lines)
    {
        StringWriter output = new StringWriter();
        foreach (string line in lines) Commands.Execute(line, output);
        return output.ToString();
    }

    /// <summary>The mobile roulette's item that shows the game, once drags have turned it into sight.</summary>
    protected string Roulette(string game)
    {
        const string items = "UI Root/Main/roulette/itemsParent";
        for (int turn = 0; turn < 30; turn++)
        {
            GameRouletteItem[] all = Commands.Find(items).GetComponentsInChildren<GameRouletteItem>();
            int at = Array.FindIndex(all, i => i.gameName == game && i.sprite_icon.isVisible);
            if (at >= 0) return items + "/RouletteItem(Clone)[" + at + "]";
            Do("drag " + items + "/RouletteItem(Clone)[" + Array.FindIndex(all, i => i.sprite_icon.isVisible) + "] 10 10", "wait 2");
        }
        throw new InvalidOperationException(game + " never shows on the roulette");
    }

    protected static string Text(string path) { return Commands.Find(path).GetComponent<UILabel>().text; }
    protected static bool Shown(string path) { return Commands.Find(path).activeInHierarchy; }

    public void Dispose()
    {
        Server.Dispose();
        Console.SetError(_stderr);
        Debug.Out = _stderr;
        File.Delete(_prefs);
    }
}
