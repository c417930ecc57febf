/*
 * Checks, on a fresh Play data folder, that number files read back as written and that the
 * README's consent click and hover input win level one, tracing the engine log and printed status.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void FileNumbersReadBackAsWrittenAndMinusOneWhenMissingOrUnparsable()
    {
        using var play = new Play();
        GameController.WriteFileNumber("/number.txt", 42);
        Assert.Equal(42, GameController.ReadFileNumber("/number.txt"));
        Assert.Equal(-1, GameController.ReadFileNumber("/missing.txt"));
        // The slash-led names resolve inside play.data: this file, written there directly, is what
        // "/bad.txt" reads.
        File.WriteAllText(Path.Combine(play.data, "bad.txt"), "4x2");
        Assert.Equal(-1, GameController.ReadFileNumber("/bad.txt"));
    }

    [Fact]
    public void ReadmeInputAcceptsConsentWinsLevelOneAndLoadsLevelTwo()
    {
        // Without the consent file, the accept click is needed to get past the warning screen.
        using var play = new Play(consent: false);
        play.Do("wait 4.2\nclick accept\nwait 1\n" + Play.Hover + "wait 2.5");
        // Only the scene and sound lines are compared, in their logged order.
        Assert.Equal(new[]
        {
            "scene loaded: WarningScene", "scene unloaded: WarningScene", "scene loaded: GameScene", "scene loaded: Level1",
            "sound: launch (volume 0.00)", "sound: explode (volume 0.26)", "scene unloaded: Level1", "scene loaded: Level2",
        }, Engine.log.Where(line => line.StartsWith("scene") || line.StartsWith("sound")));
        string printed = play.output.ToString();
        Assert.Contains("GameScene Off [game,consent]", printed);
        Assert.Contains("Level2 Playing [game] score=1", printed);
    }
}
