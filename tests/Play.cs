using System;
using System.IO;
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

    public Play()
    {
        Folder = Directory.CreateTempSubdirectory("game").FullName;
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

    /// <summary>Everything printed since the start.</summary>
    public string All => _output.ToString();

    public CharacterStats Stats => CharacterManager.Instance.Stats;
    public static GameData Data => GameScene.Data;
    public int Tab => TabManager.Instance.GetCurrentTabIndex();

    /// <summary>Every encounter is a fight with this enemy, which stays where it is put.</summary>
    public void Only(EnemyData enemy)
    {
        foreach (EncounterManager.EncounterTier tier in Data.Tiers) { tier.enemyPool = new[] { enemy }; tier.bossPool = null; }
        Set(EncounterManager.Instance, "combatEncounterRate", 1f);
        enemy.speedRange = new Vector2Int(60, 60);
    }

    /// <summary>Starts a fight with the enemy from the settings' Debug Encounter: the combat menu opens.</summary>
    public string Fight(EnemyData enemy)
    {
        Only(enemy);
        return Do("click Settings", "click DebugEncounter", "click Fight");
    }

    /// <summary>
    /// A fight with the Mine Golem, whose every turn is that mine pattern, through the player's
    /// first turn: the enemy's minefield turn has begun.
    /// </summary>
    public void MinefieldFight(int patternId)
    {
        Data.Golem.minePatternIds = new[] { patternId };
        Set(CombatManager.Instance, "bossMinefieldChance", 1f);
        Fight(Data.Golem);
        PlayerTurn(null);
    }

    /// <summary>Wins a fight with a one-HP Slime that drops that item: the loot popup is open.</summary>
    public void WinDropping(string itemId)
    {
        Data.Slime.maxHP = 1;
        Data.Slime.possibleDrops = Data.List(itemId);
        Data.Slime.dropChance = 1f;
        Fight(Data.Slime);
        PlayerTurn(null);
    }

    /// <summary>The player's turn: the card (if any), Attack, the countdown, Fire at the aim, the result.</summary>
    public string PlayerTurn(string card, params string[] aim)
    {
        string shown = card != null ? Do("click " + card) : "";
        shown += Do("click Attack", "wait 3.1");
        foreach (string key in aim) shown += Do("key " + key);
        return shown + Do("click Fire", "wait 1.6");
    }

    /// <summary>The enemy's turn: the countdown, the player's moves, the timer, the result.</summary>
    public string EnemyTurn(params string[] moves)
    {
        string shown = Do("wait 3.1");
        foreach (string key in moves) shown += Do("key " + key);
        return shown + Do("wait 5", "wait 1.6");
    }

    public string SaveFile => File.ReadAllText(Path.Combine(Folder, "save.json"));

    /// <summary>Arranges a private field of a running component, as a test's setup.</summary>
    public static void Set(object target, string field, object value) => GameScene.Set(target, field, value);

    public static T Get<T>(object target, string field) => (T)GameScene.Field(target, field).GetValue(target);

    public void Dispose()
    {
        Assert.DoesNotContain("[Exception]", All);
        EngineHost.Unload();
        try { Directory.Delete(Folder, true); } catch (IOException) { }
    }
}
