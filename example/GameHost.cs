using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Kirurobo;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// The host's part of scene.md: loads the scene on the engine stand-in, runs its frames and takes
/// the player's commands, printing what the screen shows, the log lines and the sounds.
/// </summary>
public class GameHost
{
    public const string Commands = "show, click NAME [N], slide NAME VALUE, key w|a|s|d, wait SECONDS, pause, resume, focus on|off, resize W H, safearea X Y W H, quit";

    private readonly TextWriter _output;

    /// <summary>dataFolder, when given, holds the save and the settings.</summary>
    public GameHost(string dataFolder, TextWriter output)
    {
        _output = output;
        EngineHost.Output = line => _output.WriteLine(line);
        EngineHost.Reset();
        if (dataFolder != null) Application.persistentDataPath = Path.GetFullPath(dataFolder);
        Screen.SetResolution(400, 800, false);
        EngineHost.SafeArea = null;
        GameScene.Register();
        EngineHost.LoadScene(GameScene.Name);
        EngineHost.Frame();
    }

    public bool Running => !EngineHost.QuitRequested;

    /// <summary>Runs one command line, then at least one frame.</summary>
    public void Run(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        string rest = string.Join(" ", words.Skip(1));
        switch (words[0].ToLowerInvariant())
        {
            case "show": Show(); break;
            case "click": Click(words.Skip(1).ToList()); break;
            case "slide": Slide(words); break;
            case "key": Key(rest); break;
            case "wait":
                if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) { Say("wait SECONDS"); return; }
                for (float t = 0f; t < seconds && Running; t += EngineHost.FrameStep) Step();
                return;
            case "pause": EngineHost.Broadcast("OnApplicationPause", true); break;
            case "resume": EngineHost.Broadcast("OnApplicationPause", false); break;
            case "focus": EngineHost.Broadcast("OnApplicationFocus", rest == "on"); break;
            case "resize":
                Screen.SetResolution(Int(words, 1), Int(words, 2), false);
                EngineHost.SafeArea = null;
                break;
            case "safearea": EngineHost.SafeArea = new Rect(Int(words, 1), Int(words, 2), Int(words, 3), Int(words, 4)); break;
            case "quit": Application.Quit(); return;
            default: Say("commands: " + Commands); return;
        }
        Step();
    }

    private void Step()
    {
        EngineHost.Frame();
        // A scene loaded at the end of a frame starts in the next one.
        if (EngineHost.SceneLoaded) EngineHost.Frame();
    }

    private void Say(string text) => _output.WriteLine(text);

    private static int Int(string[] words, int index)
        => index < words.Length && int.TryParse(words[index], out int v) ? v : 0;

    // ------------------------------------------------------------------ show

    private void Show()
    {
        var window = Find<UniWindowController>().FirstOrDefault();
        var panel = (RectTransform)EngineHost.SceneRoots.First(r => r.name == "SafeArea").transform;
        Say($"window {Screen.width}x{Screen.height} alpha {window?.alphaValue:0.00} topmost {(window != null && window.isTopmost ? "on" : "off")} "
            + $"root panel {panel.anchorMin}-{panel.anchorMax}");
        int tab = TabManager.Instance != null ? TabManager.Instance.GetCurrentTabIndex() : -1;
        GameObject shown = Enumerable.Range(0, panel.childCount).Select(i => panel.GetChild(i).gameObject)
            .FirstOrDefault(p => p.activeSelf);
        Say($"tab {tab} {shown?.name}");
        if (shown != null)
            for (int i = 0; i < shown.transform.childCount; i++) ShowObject(shown.transform.GetChild(i).gameObject, 1);
    }

    private void ShowObject(GameObject go, int depth)
    {
        if (!go.activeInHierarchy) return;
        var children = Enumerable.Range(0, go.transform.childCount).Select(i => go.transform.GetChild(i).gameObject)
            .Where(c => c.activeInHierarchy).ToList();
        string parts = Describe(go);
        // A bar of plain image segments shows on one line.
        if (children.Count > 2 && children.All(c => c.transform.childCount == 0 && Describe(c).StartsWith("image ")
                && c.GetComponent<Button>() == null) && children.Select(c => c.GetComponent<Image>().sprite?.name).Distinct().Count() == 1)
        {
            Say($"{new string(' ', depth * 2)}{go.name}: {children.Count} x {children[0].GetComponent<Image>().sprite?.name} ["
                + string.Join(" ", children.Select(c => ColorName(c.GetComponent<Image>().color))) + "]");
            return;
        }
        Say($"{new string(' ', depth * 2)}{go.name}{(parts.Length > 0 ? ": " + parts : "")}");
        foreach (GameObject child in children) ShowObject(child, depth + 1);
    }

    private static string Describe(GameObject go)
    {
        var parts = new List<string>();
        var text = go.GetComponent<TMP_Text>();
        if (text != null) parts.Add($"\"{text.text}\"" + (text.color.Equals(Color.white) ? "" : $" ({ColorName(text.color)})"));
        var image = go.GetComponent<Image>();
        if (image != null && go.GetComponent<Button>() == null)
            parts.Add($"image {image.sprite?.name ?? "none"}" + (image.color.Equals(Color.white) ? "" : $" ({ColorName(image.color)})"));
        var button = go.GetComponent<Button>();
        if (button != null)
            parts.Add(button.interactable ? "[button]" : "[button, not interactable]");
        var slider = go.GetComponent<Slider>();
        if (slider != null) parts.Add($"slider {slider.value:0.##} ({slider.minValue:0.##}..{slider.maxValue:0.##})");
        return string.Join(" ", parts);
    }

    private static string ColorName(Color c)
    {
        if (c.Equals(Color.white)) return "white";
        if (c.Equals(Color.black)) return "black";
        if (c.Equals(Color.red)) return "red";
        if (c.Equals(Color.green)) return "green";
        if (c.Equals(new Color(0.5f, 0.5f, 0.5f, 1f))) return "grey";
        return $"rgba({c.r:0.##},{c.g:0.##},{c.b:0.##},{c.a:0.##})";
    }

    // ------------------------------------------------------------------ input

    private void Click(List<string> words)
    {
        int n = 1;
        if (words.Count > 1 && int.TryParse(words[^1], out int parsed)) { n = parsed; words.RemoveAt(words.Count - 1); }
        string name = string.Join(" ", words);
        List<Button> matches = Find<Button>().Where(b => b.gameObject.activeInHierarchy && b.interactable
            && (b.gameObject.name == name || Labels(b.gameObject).Contains(name))).ToList();
        if (n < 1 || n > matches.Count)
        {
            Say($"no clickable button '{name}'" + (n > 1 ? $" number {n}" : ""));
            return;
        }
        matches[n - 1].onClick.Invoke();
    }

    private void Slide(string[] words)
    {
        Slider slider = words.Length == 3 ? Find<Slider>().FirstOrDefault(s => s.gameObject.activeInHierarchy && s.gameObject.name == words[1]) : null;
        if (slider == null || !float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
        {
            Say("no visible slider for: " + string.Join(" ", words));
            return;
        }
        slider.value = value;
    }

    private void Key(string key)
    {
        KeyControl control = key switch
        {
            "w" => Keyboard.current.wKey,
            "a" => Keyboard.current.aKey,
            "s" => Keyboard.current.sKey,
            "d" => Keyboard.current.dKey,
            _ => null,
        };
        if (control == null) Say("key w|a|s|d");
        else control.Press();
    }

    private static IEnumerable<string> Labels(GameObject go)
    {
        foreach (TMP_Text text in All(go).Where(o => o.activeInHierarchy).Select(o => o.GetComponent<TMP_Text>()).Where(t => t != null))
            yield return text.text;
    }

    /// <summary>Every component of type T in the scene, in scene order.</summary>
    public static IEnumerable<T> Find<T>()
        => EngineHost.SceneRoots.ToList().SelectMany(All).Select(o => o.GetComponent<T>()).Where(c => c != null);

    private static IEnumerable<GameObject> All(GameObject go)
    {
        yield return go;
        for (int i = 0; i < go.transform.childCount; i++)
            foreach (GameObject o in All(go.transform.GetChild(i).gameObject)) yield return o;
    }
}
