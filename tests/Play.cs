using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

// The game's classes share static state (GameEvents, the Instance singletons).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A game started as the README starts it, in its own temporary data folder, driven by the
/// host's commands.
/// </summary>
public sealed class Play : IDisposable
{
    private readonly StringWriter _output = new StringWriter();
    public readonly string Folder;
    public GameHost Host { get; private set; }

    public Play(string folder = null)
    {
        Folder = folder ?? Directory.CreateTempSubdirectory("game").FullName;
        Start();
    }

    /// <summary>Starts the program again on the same folder.</summary>
    public void Start()
    {
        Host = new GameHost(Folder, _output);
    }

    /// <summary>Runs the commands and returns what they printed.</summary>
    public string Do(params string[] commands)
    {
        int from = _output.GetStringBuilder().Length;
        foreach (string command in commands) Host.Run(command);
        return _output.ToString().Substring(from);
    }

    /// <summary>The line of `show` for the object of that name, such as "Money: \"10\"".</summary>
    public string Line(string name)
        => Do("show").Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(name + ":") || l == name);

    public CharacterStats Stats => CharacterManager.Instance.Stats;

    public string SaveFile => File.ReadAllText(Path.Combine(Folder, "save.json"));

    /// <summary>Arranges a private field of a running component, as a test's setup.</summary>
    public static void Set(object target, string field, object value) => GameScene.Set(target, field, value);

    public static T Get<T>(object target, string field)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }

    public void Dispose()
    {
        EngineHost.Unload();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
