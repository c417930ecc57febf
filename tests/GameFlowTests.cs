/*
 * Plays the game from its opening warning scene, or from an already started level, and checks the
 * flow between scenes, screens and controller states. It covers consent, score and save files,
 * continues paid by rewarded ads, pause and resume, credits, skip and prev, level order, and
 * interstitial rotation. Input is scripted as Do command lines (hold, touch, wait, click, back,
 * background, foreground) mixed with Until and HoverUntil waits. Results are read back as log
 * counts, saved file contents, the current level name and the state name. Setting
 * Application.internetReachability directly makes ad loads fail or succeed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The game flow, played from the example's start.</summary>
public class GameFlowTests
{
    /// <summary>
    /// A 0.1 s tap launches a firework, and six seconds of waiting with nothing held lets it fall
    /// and die.
    /// </summary>
    const string Sink = "hold 0.1\nwait 6";

    [Fact]
    public void WarningTextFadesInStaysAndFadesOutThenGameSceneLoads()
    {
        using var play = new Play();
        play.Do("wait 0.5");
        Text text = play.host.scenes.warningText;
        // The alpha is about half after 0.5 s, fully opaque at 2.5 s, and back near half at 3.5 s
        // while still in WarningScene. GameScene replaces it by 4.1 s.
        Assert.InRange(text.color.a, 0.4f, 0.6f);
        play.Do("wait 2");
        Assert.Equal(1f, text.color.a);
        play.Do("wait 1");
        Assert.InRange(text.color.a, 0.4f, 0.6f);
        Assert.Equal("WarningScene", play.Level);
        play.Do("wait 0.6");
        Assert.Equal(1, play.Count("scene loaded: GameScene"));
        Assert.Equal(1, play.Count("scene unloaded: WarningScene"));
    }

    [Fact]
    public void ConsentIsAskedOnceAndAcceptingTurnsTheControllerOn()
    {
        // Without stored consent, the consent screen keeps the controller Off and no level loads
        // until Accept is clicked.
        using var play = new Play(consent: false);
        play.Do("wait 6");
        Assert.True(play.Shows("consent"));
        Assert.Equal("Off", play.State);
        Assert.Equal(0, play.Count("scene loaded: Level1"));
        play.Do("click privacy");
        Assert.Equal(1, play.Count("url opened: https://games.example/RFWprivacy_policy.html"));
        play.Do("click accept\nwait 0.1");
        // Accepting writes "1" to gdpr.txt. After a restart that file skips the consent screen, so
        // Level1 loads by itself.
        Assert.Equal("1", play.File("gdpr.txt"));
        Assert.False(play.Shows("consent"));
        Assert.Equal("Level1", play.Level);

        play.Restart();
        play.Do("wait 4.2");
        Assert.False(play.Shows("consent"));
        Assert.Equal("Level1", play.Level);
    }

    [Fact]
    public void GameStartShowsTheBestScoreLoadsLevelOneAndRequestsAds()
    {
        // bestScore.txt is seeded with 7, which must appear as the high score text once the game
        // starts.
        using var play = new Play(0, true, "bestScore.txt=7");
        play.Do("wait 4.3");
        Assert.Equal("7", play.Controller.highscoreText.text);
        Assert.Equal("Level1", play.Level);
        Assert.Equal(new Vector3(0, -4), play.Find<Cannon>().transform.position);
        // Do returns the session, which lets a wait be chained straight into the query.
        Assert.Equal(GameElement.GameElementStates.Active, play.Do("wait 0.5").Find<Sun>().elementState);
        foreach (string ad in new[] { "banner", "interstitial", "rewarded video" })
            Assert.Equal(1, play.Count("ad: admob " + ad + " loaded"));
    }

    [Fact]
    public void TouchFiresAndHoldingOnTheSunExplodesIntoTheNextLevel()
    {
        using var play = Play.Started();
        // The shared hover script is replayed with each hold turned into a touch at (540, 960).
        // Each line runs only until the explosion sound has been logged, so no input is sent after
        // the firework explodes.
        foreach (string line in Play.Hover.Replace("hold", "touch 540 960").Split('\n'))
            if (play.Count("sound: explode (volume 0.26)") == 0)
                play.Do(line);
        Assert.Equal(1, play.Count("sound: launch (volume 0.00)"));
        Firework firework = play.Firework;
        Assert.Equal("1", play.Score);
        Assert.True(firework.GetComponent<ParticleSystem>().isPlaying);
        // The explosion must have shifted the hue in the colour grading profile.
        Assert.NotEqual(0f, play.host.scenes.profile.colorGrading.settings.basic.hueShift);
        Sun sun = play.Find<Sun>();
        // The level stays Level1 until the sun is Dead, and Level2 is loaded within the next 0.1
        // s.
        play.Until(() => sun.elementState == GameElement.GameElementStates.Dead);
        Assert.Equal("Level1", play.Level);
        play.Do("wait 0.1");
        Assert.Equal("Level2", play.Level);
    }

    [Fact]
    public void OnTheReversedLevelHoldingSinksOntoTheSunAndLettingGoRisesPastTheCannon()
    {
        using var play = Play.Started(12);
        play.Do(Play.Hover);
        Firework firework = play.Firework;
        play.Until(() => play.Count("sound: explode (volume 0.26)") == 1);
        // On level 12 holding sinks the firework, so it explodes on the sun between y = -2 and 0
        // instead of above the cannon.
        Assert.InRange(firework.transform.position.y, -2f, 0f);
        Assert.Equal("1", play.Score);
        play.Win();
        play.Do("hold 0.1\nwait 2");
        firework = play.Firework;
        // In the next game a tap followed by 2 s lifts the firework above 6. It then dies at full
        // charge without a second explosion.
        Assert.True(firework.transform.position.y > 6f);
        play.Until(() => firework.elementState != GameElement.GameElementStates.Active);
        Assert.Equal(1f, Firework.chargedPercentage, 0.01f);
        Assert.Equal(1, play.Count("sound: explode (volume 0.26)"));
    }

    [Fact]
    public void DeathWithNoRewardedAdEndsTheGameSavingBestScoreAndGamesPlayed()
    {
        using var play = new Play();
        // With no network, no rewarded ad can load, so the death below offers no continue and ends
        // the game at once.
        Application.internetReachability = NetworkReachability.NotReachable;
        play.Do("wait 5.2").Win();
        Assert.Equal("Level2", play.Level);
        play.Do(Sink);
        Assert.False(play.Shows("continue"));
        Assert.Equal("1", play.File("bestScore.txt"));
        Assert.Equal("1", play.Controller.highscoreText.text);
        Assert.Equal("1", play.File("gamesPlayed.txt"));
        Assert.Equal("Level1", play.Level);
        Assert.Equal("0", play.Score);
    }

    [Fact]
    public void ContinueReloadsTheLevelWithTheScoreThroughTheNextAdProviderOnlyOnce()
    {
        // Starting with provider 2, the continue uses admob and then moves adProvider.txt to 1.
        using var play = Play.Started(0, "adProvider.txt=2");
        play.Win();
        play.Do(Sink);
        Assert.True(play.Shows("continue"));
        Assert.Equal(1, play.Count("sound: continue (volume 1.00)"));
        play.Do("click continue\nwait 0.1");
        Assert.Equal(1, play.Count("ad: admob rewarded video shown"));
        Assert.Equal("1", play.File("adProvider.txt"));
        Assert.Equal("Level2", play.Level);
        Assert.Equal("1", play.Score);
        // A second death in the same game gets no continue offer: the game ends and drops to
        // Level1 with score 0.
        play.Do("wait 1\n" + Sink);
        Assert.False(play.Shows("continue"));
        Assert.Equal("Level1", play.Level);
        Assert.Equal("0", play.Score);
    }

    [Fact]
    public void AWatchedRewardedVideoCallsBackOnlyItsSuccessEvenWhenTheNextOneFailsToLoad()
    {
        using var play = Play.Started();
        var admob = new AdmobAdsHelper();
        admob.InitializeAdService();
        play.Do("wait 0.1");
        int watched = 0, failed = 0;
        // Success and failure are counted separately, so the pair shows which callback fired and
        // how many times.
        admob.ShowRewardedAd(() => watched++, () => failed++);
        play.host.Step();
        admob.UpdateAds();
        // The network is cut only after the ad has been shown and UpdateAds has run. The next load
        // fails, but that must not call the failure callback of the ad that was already watched.
        Application.internetReachability = NetworkReachability.NotReachable;
        play.host.Step();
        Assert.Equal(1, play.Count("ad: admob rewarded video failed to load (no network)"));
        Assert.Equal((1, 0), (watched, failed));
    }

    [Fact]
    public void ContinueCountdownEndsTheGameAfterFiveSecondsOrTwoAfterNoThanks()
    {
        using var play = Play.Started();
        foreach (string refuse in new[] { "", "click no-thanks", "back" })
        {
            play.Win();
            play.Do("hold 0.1");
            play.Until(() => play.State == "Continue");
            play.Do("wait 0.1\n" + refuse);
            // With no refusal the countdown lasts 5 s: still Continue at 0.1 + 4.8 = 4.9 s and
            // Playing at 5.1 s. After no-thanks or back it lasts 2 s: Continue at 1.9 s after the
            // refusal and Playing at 2.1 s.
            float seconds = refuse == "" ? 4.9f : 2f;
            play.Do($"wait {seconds - 0.1f}");
            Assert.Equal("Continue", play.State);
            play.Do("wait 0.2");
            Assert.Equal("Playing", play.State);
            Assert.Equal("Level1", play.Do("wait 0.1").Level);
            play.Do("wait 0.5");
        }
    }

    [Fact]
    public void PauseFreezesThePlayAndResumeCountsDownAtDoubleSpeed()
    {
        using var play = Play.Started();
        play.Do("hold 0.5\nclick pause");
        Firework firework = play.Firework;
        play.Do("wait 0.1");
        Assert.True(play.Shows("paused"));
        Assert.True(play.host.scenes.profile.vignette.enabled);
        Assert.Equal(1f, play.host.scenes.profile.vignette.settings.intensity);
        // While paused the firework's body sleeps, so its position and the background's texture
        // offset stay the same over a full second.
        Assert.False(firework.rigidbody2D.IsAwake());
        Vector3 position = firework.transform.position;
        Vector2 offset = play.host.scenes.background.GetTextureOffset("_MainTex");
        play.Do("wait 1");
        Assert.Equal(position, firework.transform.position);
        Assert.Equal(offset, play.host.scenes.background.GetTextureOffset("_MainTex"));

        play.Do("click resume\nwait 0.75");
        Assert.True(play.Shows("resume"));
        // Partway through the resume countdown the vignette intensity has faded to about half of
        // its paused value.
        Assert.InRange(play.host.scenes.profile.vignette.settings.intensity, 0.4f, 0.6f);
        // Back during the countdown returns to Paused. A second back from Paused resumes, and the
        // game is Playing once the 1.55 s countdown has passed.
        play.Do("back");
        Assert.Equal("Paused", play.State);
        play.Do("back\nwait 1.55");
        Assert.Equal("Playing", play.State);
        Assert.True(firework.rigidbody2D.IsAwake());
        // Sending the app to the background pauses the game. Back during play also pauses it.
        play.Do("background");
        Assert.Equal("Paused", play.State);
        play.Do("foreground\nwait 0.1\nclick resume\nwait 1.6\nback");
        Assert.Equal("Paused", play.State);

        play.Do("back\nwait 1.6");
        // Once the firework has exploded, back no longer pauses and the state stays Playing.
        play.HoverUntil(() => firework.Expolded());
        play.Do("wait 0.1\nback");
        Assert.Equal("Playing", play.State);
    }

    [Fact]
    public void CreditsShowFromThePauseScreenAndGoBackToIt()
    {
        using var play = Play.Started();
        play.Do("click pause\nwait 0.1\nclick credits\nwait 0.1");
        Assert.True(play.Shows("credits"));
        play.Do("back\nwait 0.1");
        Assert.True(play.Shows("paused"));
        play.Do("click credits\nwait 0.1\nclick credits-back\nwait 0.1");
        Assert.True(play.Shows("paused"));
    }

    [Fact]
    public void ReplayEndsTheGameAndStartsAgainAtLevelOne()
    {
        using var play = Play.Started();
        play.Win();
        play.Do("click pause\nwait 0.1\nclick replay\nwait 0.1");
        // Replaying ends the game just like dying: the best score and games played are saved, and
        // play restarts at Level1 with score 0.
        Assert.Equal("1", play.File("bestScore.txt"));
        Assert.Equal("1", play.File("gamesPlayed.txt"));
        Assert.Equal("Level1", play.Level);
        Assert.Equal("0", play.Score);
        Assert.Equal("Playing", play.State);
    }

    [Fact]
    public void SkipShowsAfterTenLevelsInARowThenPrevGoesBackOne()
    {
        using var play = Play.Started();
        for (int i = 0; i < 9; i++)
            play.Win();
        play.Do("click skip");
        // After nine wins skip is not yet on screen, and the click only logs that fact as the last
        // output line.
        Assert.Equal("skip is not on screen", play.output.ToString().Trim().Split('\n').Last().Trim());
        play.Win();
        Assert.Equal("Level11", play.Level);
        // After the tenth win, skip from Level11 goes to Level12 and keeps the score of 10. After
        // a 0.6 s wait, prev goes back to Level11.
        play.Do("click prev\nclick skip\nwait 0.1");
        Assert.Equal("Level12", play.Level);
        Assert.Equal("10", play.Score);
        play.Do("wait 0.6\nclick prev\nwait 0.1");
        Assert.Equal("Level11", play.Level);
        play.Do("wait 0.6\nclick skip\nwait 0.1");
        Assert.Equal("Level12", play.Level);
    }

    [Fact]
    public void HeldKeysFireAndRiseEveryFrameTouchOnAButtonDoesNotAndEscapePauses()
    {
        using var play = Play.Started();
        // A touch at (1000, 1840) lands on a button, so it launches nothing. Holding W fires and
        // rises about 5 units per second, for 2.4 to 2.6 units over 0.5 s.
        play.Do("touch 1000 1840 0.5");
        Assert.Null(play.Firework);
        Engine.SetKey(KeyCode.W, true);
        play.Do("wait 0.1");
        float y = play.Firework.transform.position.y;
        play.Do("wait 0.5");
        Engine.SetKey(KeyCode.W, false);
        Assert.InRange(play.Firework.transform.position.y - y, 2.4f, 2.6f);
        play.Do("back");
        Assert.Equal("Paused", play.State);
    }

    /// <summary>
    /// Inclusive ranges of level positions inside which the level order may be shuffled. Every
    /// position outside them must hold its own level number.
    /// </summary>
    static readonly (int start, int finish)[] ShuffleIntervals =
        { (4, 5), (13, 15), (17, 18), (22, 23), (26, 27), (37, 38), (43, 45), (47, 48), (52, 54), (55, 57), (58, 59) };

    [Fact]
    public void AllLevelsAreWonInAnOrderShuffledOnlyInsideIntervalsAndPrevWrapsToTheLast()
    {
        using var play = Play.Started();
        var order = new List<int> { 1 };
        for (int position = 2; position <= Scenes.LevelCount; position++)
        {
            play.Win();
            order.Add(int.Parse(play.Level.Substring("Level".Length)));
        }
        // Sorted, the played order must be exactly 1 to LevelCount, so each level is won once and
        // none repeats.
        Assert.Equal(Enumerable.Range(1, Scenes.LevelCount), order.OrderBy(level => level));
        for (int position = 1; position <= Scenes.LevelCount; position++)
        {
            // FirstOrDefault returns (0, 0) when no interval holds the position. Position 6
            // therefore must hold level 6, while position 14, inside (13, 15), may hold level 13,
            // 14 or 15.
            var interval = ShuffleIntervals.FirstOrDefault(i => i.start <= position && position <= i.finish);
            if (interval.start == 0)
                Assert.Equal(position, order[position - 1]);
            else
                Assert.InRange(order[position - 1], interval.start, interval.finish);
        }
        // After the last level, skip wraps to Level1. Prev then wraps back to Level60 with score
        // 59.
        play.Do("click skip\nwait 0.7");
        Assert.Equal("Level1", play.Level);
        play.Do("click prev\nwait 0.1");
        Assert.Equal("Level60", play.Level);
        Assert.Equal("59", play.Score);
    }

    [Fact]
    public void InterstitialShowsEveryThirdGameFromTheNextProviderWithOneLoaded()
    {
        using var play = Play.Started(0, "adProvider.txt=2");
        // gamesPlayed.txt counts 1, 2 and then 0. The interstitial shows on the third game,
        // provider 2 changes to 1, and none of these deaths offers a continue.
        foreach (string gamesPlayed in new[] { "1", "2", "0" })
        {
            Assert.Equal(0, play.Count("ad: admob interstitial shown"));
            DieOnLevelOne(play);
            Assert.Equal(gamesPlayed, play.File("gamesPlayed.txt"));
        }
        Assert.Equal(1, play.Count("ad: admob interstitial shown"));
        Assert.Equal("1", play.File("adProvider.txt"));
        Assert.Equal(0, play.Count("sound: continue (volume 1.00)"));
    }

    [Fact]
    public void WithNoAdLoadedNoInterstitialShowsAndTheRotationStaysUntilOneLoads()
    {
        using var play = new Play(0, true, "adProvider.txt=2");
        Application.internetReachability = NetworkReachability.NotReachable;
        play.Do("wait 5.2");
        for (int game = 0; game < 3; game++)
            DieOnLevelOne(play);
        // With no ad loaded the counter is not reset and runs on to 3, and the provider stays at
        // 2. Once the network returns, the next death shows an interstitial and the rotation moves
        // on to 1.
        Assert.Equal("3", play.File("gamesPlayed.txt"));
        Assert.Equal("2", play.File("adProvider.txt"));
        Assert.DoesNotContain(Engine.log, line => line.EndsWith(" shown") && line.StartsWith("ad: admob i"));
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        play.Do("wait 0.5");
        DieOnLevelOne(play);
        Assert.Equal(1, play.Count("ad: admob interstitial shown"));
        Assert.Equal("1", play.File("adProvider.txt"));
    }

    static void DieOnLevelOne(Play play)
    {
        // A death is detected as one more load of Level1 than before the tap. The extra 0.6 s lets
        // the reloaded level settle before the next game.
        int loads = play.Count("scene loaded: Level1");
        play.Do("hold 0.1");
        play.Until(() => play.Count("scene loaded: Level1") > loads);
        play.Do("wait 0.6");
    }
}
