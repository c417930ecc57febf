using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The stand-in engine is one global state, as Unity's is.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A player at the example's start, on a fresh data folder: gives the example's commands and looks
/// at what the game shows.
/// </summary>
public sealed class Play : IDisposable
{
    /// <summary>The README's hover input: from the launch, it keeps the firework on the sun.</summary>
    public const string Hover = "hold 0.8\nwait 0.6\n" +
        "hold 0.4\nwait 0.2\nhold 0.4\nwait 0.2\nhold 0.4\nwait 0.2\nhold 0.4\nwait 0.2\n" +
        "hold 0.4\nwait 0.2\nhold 0.4\nwait 0.2\nhold 0.4\nwait 0.2\n";

    public readonly string data = Directory.CreateTempSubdirectory().FullName;
    public readonly StringWriter output = new StringWriter();
    public Host host;
    readonly int m_level;

    /// <summary>With consent already given, unless told otherwise; files are name=text.</summary>
    public Play(int level = 0, bool consent = true, params string[] files)
    {
        m_level = level;
        if (consent)
            files = files.Append("gdpr.txt=1").ToArray();
        foreach (string file in files)
            System.IO.File.WriteAllText(Path.Combine(data, file.Split('=')[0]), file.Split('=')[1]);
        Restart();
    }

    /// <summary>Starts the program again on the same data folder.</summary>
    public void Restart() => host = new Host(m_level, data, output);

    /// <summary>Past the warning screen, into the first level with its cannon ready.</summary>
    public static Play Started(int level = 0, params string[] files) => new Play(level, true, files).Do("wait 5.2");

    public Play Do(string commands)
    {
        foreach (string line in commands.Split('\n'))
            host.Command(line);
        return this;
    }

    public void Dispose() => Directory.Delete(data, true);

    public GameController Controller => host.scenes.controller;
    public string Level => SceneManager.GetActiveScene().name;
    public string State => host.GameState;
    public string Score => Controller.scoreText.text;
    public Firework Firework => host.Firework;
    public bool Shows(string canvas) => host.scenes.canvases[canvas].gameObject.activeInHierarchy;
    public string File(string name) => System.IO.File.ReadAllText(Path.Combine(data, name));
    public int Count(string printed) => Engine.log.Count(line => line == printed);

    /// <summary>The components of the type in the active scene, depth first.</summary>
    public List<T> All<T>() where T : Component
    {
        var found = new List<T>();
        foreach (GameObject root in SceneManager.GetActiveScene().GetRootGameObjects())
            Collect(root.transform, found);
        return found;
    }

    public T Find<T>() where T : Component => All<T>().FirstOrDefault();

    static void Collect<T>(Transform transform, List<T> found) where T : Component
    {
        T component = transform.gameObject.GetComponent<T>();
        if (component != null)
            found.Add(component);
        for (int i = 0; i < transform.childCount; i++)
            Collect(transform.GetChild(i), found);
    }

    /// <summary>Steps frames until the condition holds, for at most so many seconds.</summary>
    public void Until(Func<bool> condition, float seconds = 30)
    {
        for (int i = (int)(seconds * Host.FramesPerSecond); i > 0 && !condition(); i--)
            host.Step();
        Assert.True(condition(), "timed out at " + host.Status());
    }

    /// <summary>
    /// Fires, then holds the firework at a height as a watching player would: holding while it is
    /// below, letting go while above, until the condition holds. A reversed level is the screen
    /// upside down, so there the height is mirrored too.
    /// </summary>
    public void HoverUntil(Func<bool> condition, float height = 1f, float seconds = 30)
    {
        Until(() =>
        {
            Firework firework = Firework;
            float ahead = firework == null ? 0 : firework.transform.position.y + 0.3f * firework.GetComponent<Rigidbody2D>().velocity.y;
            Engine.SetKey(KeyCode.Space, firework == null || (firework.reverseScreen ? ahead > -height : ahead < height));
            return condition();
        }, seconds);
        Engine.SetKey(KeyCode.Space, false);
    }

    /// <summary>Holds the firework on the sun until the next level is on, its cannon ready.</summary>
    public void Win()
    {
        string level = Level;
        HoverUntil(() => Level != level);
        Until(() => Level.StartsWith("Level"));
        Do("wait 0.6");
    }
}
