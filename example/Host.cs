using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Plays the host's part: registers the scenes, loads the warning scene and runs 60 frames a second
/// of game time, driven by a player's commands. It prints a status line every second of game time
/// and whenever the game state or the level changes.
/// </summary>
public class Host
{
    public const int FramesPerSecond = 60;

    /// <summary>The controller keeps its state private; the host reads it as the inspector would.</summary>
    static readonly FieldInfo s_gameState = typeof(GameController).GetField("m_gameState", BindingFlags.NonPublic | BindingFlags.Instance);

    public readonly Scenes scenes;
    readonly TextWriter m_output;
    string m_lastChange;

    public Host(int level, string dataPath, TextWriter output)
    {
        Engine.Reset();
        Engine.output = m_output = output;
        Directory.CreateDirectory(dataPath);
        Application.persistentDataPath = dataPath;
        scenes = new Scenes(level);
        SceneManager.LoadScene(Scenes.WarningScene);
    }

    public void Run(TextReader input)
    {
        string line;
        while ((line = input.ReadLine()) != null)
            Command(line);
        m_output.WriteLine(Status());
    }

    /// <summary>hold S, wait S, touch X Y S, back (a frame down, a frame up), click NAME, background, foreground.</summary>
    public void Command(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        float Number(int i) => float.Parse(words[i], CultureInfo.InvariantCulture);
        switch (words.FirstOrDefault())
        {
            case null:
                break;
            case "hold":
                Engine.SetKey(KeyCode.Space, true);
                Run(Number(1));
                Engine.SetKey(KeyCode.Space, false);
                break;
            case "wait":
                Run(Number(1));
                break;
            case "touch":
                Engine.SetTouch(new Vector2(Number(1), Number(2)));
                Run(Number(3));
                Engine.SetTouch(null);
                break;
            case "back":
                Engine.SetKey(KeyCode.Escape, true);
                Step();
                Engine.SetKey(KeyCode.Escape, false);
                Step();
                break;
            case "click":
                Click(words[1]);
                break;
            case "background":
            case "foreground":
                Engine.ApplicationPause(words[0] == "background");
                break;
            default:
                m_output.WriteLine("unknown command: " + line);
                break;
        }
    }

    /// <summary>Runs the frames of so many seconds.</summary>
    public void Run(float seconds)
    {
        for (int i = (int)Math.Round(seconds * FramesPerSecond); i > 0; i--)
            Step();
    }

    public void Step()
    {
        ShowSkipButtons();
        Engine.Frame(1f / FramesPerSecond);
        string change = SceneManager.GetActiveScene().name + " " + GameState;
        if (change != m_lastChange || Engine.frame % FramesPerSecond == 0)
            m_output.WriteLine(Status());
        m_lastChange = change;
    }

    /// <summary>Runs a button's onClick if it is on screen.</summary>
    public void Click(string name)
    {
        ShowSkipButtons();
        if (!scenes.buttons.TryGetValue(name, out var button) || !button.isActiveAndEnabled)
            m_output.WriteLine(name + " is not on screen");
        else
            button.onClick.Invoke();
    }

    /// <summary>The skip and prev buttons are on screen only while the controller allows them.</summary>
    void ShowSkipButtons()
    {
        if (scenes.controller != null)
        {
            scenes.buttons["skip"].gameObject.SetActive(scenes.controller.allowedSkipButton);
            scenes.buttons["prev"].gameObject.SetActive(scenes.controller.allowedPrevButton);
        }
    }

    public string GameState => scenes.controller == null ? "-" : !scenes.controller.isActiveAndEnabled ? "Off"
        : s_gameState.GetValue(scenes.controller).ToString();

    /// <summary>The firework in the active scene, if there is one.</summary>
    public Firework Firework => SceneManager.GetActiveScene().GetRootGameObjects()
        .Select(g => g.GetComponent<Firework>()).LastOrDefault(f => f != null);

    /// <summary>Level scene, game state, canvases on screen, score, best score, firework, charge and smiley alpha.</summary>
    public string Status()
    {
        string time = (Engine.frame / (float)FramesPerSecond).ToString("0.00", CultureInfo.InvariantCulture);
        string scene = SceneManager.GetActiveScene().name;
        if (scenes.controller == null)
            return $"t={time} {scene} alpha={scenes.warningText?.color.a.ToString("0.00", CultureInfo.InvariantCulture)}";
        string canvases = string.Join(",", scenes.canvases.Where(c => c.Value.gameObject.activeInHierarchy).Select(c => c.Key));
        Firework firework = Firework;
        return string.Format(CultureInfo.InvariantCulture, "t={0} {1} {2} [{3}] score={4} best={5} firework={6} charge={7:0.00} smiley={8:0.00}",
            time, scene, GameState, canvases, scenes.controller.scoreText.text, scenes.controller.highscoreText.text,
            firework == null ? "-" : ((Vector2)firework.transform.position).ToString(), Firework.chargedPercentage, scenes.smiley.color.a);
    }
}
