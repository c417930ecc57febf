/*
 * Checks visual feedback by sampling, while a Play session runs, tutorial text, sprite and image
 * colours, material properties, post-processing profile values and transforms. Several tests turn
 * waits into frame counts at 60 frames per second to check per-frame rates of change.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>Hints and looks.</summary>
public class LooksTests
{
    [Fact]
    public void TutorialTextRetypesItsHintLetterByLetter()
    {
        using var play = Play.Started(1);
        TextMesh text = play.Find<FirstTutorialText>().GetComponent<TextMesh>();
        Assert.Equal("TAP to launch", text.text);
        const string hold = "HOLD to go up", keep = "KEEP touching the sun until\nYOU EXPLODE";
        var seen = new List<string>();
        play.HoverUntil(() =>
        {
            seen.Add(text.text);
            return text.text == keep;
        });
        // On the way from the first hint to the second, the text must show a shortened tail of
        // "TAP to launch" and then a growing start of the hold hint. It ends on the sun-contact
        // hint while the firework touches the sun.
        Assert.Contains(seen, shown => shown.Length > 0 && shown.Length < 12 && "TAP to launch".EndsWith(shown));
        Assert.Contains(seen, shown => shown.Length > 0 && shown.Length < 12 && hold.StartsWith(shown));
        Assert.Contains(hold, seen);
        Assert.True(play.Controller.PlayerContactWithSun());
    }

    [Fact]
    public void SmileyFollowsTheChargeAndFadesWithoutAFirework()
    {
        using var play = Play.Started();
        SpriteRenderer smiley = play.host.scenes.smiley;
        play.HoverUntil(() => Firework.chargedPercentage >= 0.5f);
        // The smiley's alpha tracks the charge directly, so at 50% charge it is 0.5.
        Assert.Equal(Firework.chargedPercentage, smiley.color.a, 0.01f);
        play.HoverUntil(() => !GameElement.gotFireworkInGame);
        float alpha = smiley.color.a;
        play.Do("wait 0.5");
        // Without a firework, alpha falls by one per second: 0.5 in 0.5 s, and it is stopped at 0
        // by 1.1 s.
        Assert.Equal(alpha - 0.5f, smiley.color.a, 0.02f);
        play.Do("wait 0.6");
        Assert.Equal(0f, smiley.color.a);
    }

    [Fact]
    public void CameraTemperatureFollowsTheChargeOneStepAFrameAtMost()
    {
        using var play = Play.Started();
        float Temperature() => play.host.scenes.profile.colorGrading.settings.basic.temperature;
        play.HoverUntil(() => Firework.chargedPercentage >= 0.5f);
        // The temperature is 40 times the charge, so half charge gives about 20.
        Assert.Equal(40f * Firework.chargedPercentage, Temperature(), 0.5f);
        play.HoverUntil(() => play.Level == "GameScene");
        float temperature = Temperature();
        play.Do("wait 0.1");
        // Back in GameScene the temperature falls by 6 in 0.1 s, which is six frames, so it
        // changes by at most one per frame.
        Assert.Equal(temperature - 6f, Temperature(), 0.01f);
    }

    [Fact]
    public void BackgroundsScrollWhilePlayingAndRestoreTheirMaterialsWhenDisabled()
    {
        using var play = Play.Started();
        Scenes scenes = play.host.scenes;
        play.Do("wait 1");
        Assert.NotEqual(Vector2.zero, scenes.background.GetTextureOffset("_MainTex"));
        Assert.NotEqual(Vector2.zero, scenes.grid.GetTextureOffset("_MainTex"));
        Assert.NotEqual(Vector2.zero, scenes.japanese.GetTextureOffset("_MainTex"));
        Assert.NotEqual(0f, scenes.japanese.GetFloat("_TextHeight"));
        // Unloading GameScene must put the shared materials back: zero offsets, a grid scale of
        // (1, 4) and a text height of 0.
        SceneManager.UnloadSceneAsync("GameScene");
        Assert.Equal(Vector2.zero, scenes.background.GetTextureOffset("_MainTex"));
        Assert.Equal(Vector2.zero, scenes.grid.GetTextureOffset("_MainTex"));
        Assert.Equal(new Vector2(1, 4), scenes.grid.GetTextureScale("_MainTex"));
        Assert.Equal(Vector2.zero, scenes.japanese.GetTextureOffset("_MainTex"));
        Assert.Equal(0f, scenes.japanese.GetFloat("_TextHeight"));
    }

    [Fact]
    public void VcrImageBlinksWhiteThreeSecondsThenGrayOneAndAHalf()
    {
        using var play = new Play();
        play.Until(() => play.Count("scene loaded: GameScene") == 1);
        Image vcr = play.host.scenes.buttons["pause"].GetComponent<Image>();
        int start = Engine.frame;
        play.Until(() => vcr.color.Equals(Color.gray));
        // The pause button turns gray after 180 frames (3 s) and white at 270 (1.5 s later), with
        // one frame of slack each.
        Assert.InRange(Engine.frame - start, 180, 181);
        play.Until(() => vcr.color.Equals(Color.white));
        Assert.InRange(Engine.frame - start, 270, 271);
    }

    [Fact]
    public void CannonSwingsUntilItFiresAndFlipsOnEvenLevels()
    {
        using (var play = Play.Started())
        {
            Cannon cannon = play.Find<Cannon>();
            Assert.False(cannon.GetComponent<SpriteRenderer>().flipX);
            play.Win();
            cannon = play.Find<Cannon>();
            // On level 2 the cannon, its first child sprite and its particle material (_FlipX = 1)
            // are all flipped.
            Assert.True(cannon.GetComponent<SpriteRenderer>().flipX);
            Assert.True(cannon.transform.GetChild(0).GetComponent<SpriteRenderer>().flipX);
            Assert.Equal(1f, cannon.transform.GetChild(1).GetComponent<ParticleSystemRenderer>().material.GetFloat("_FlipX"));
        }
        using (var play = Play.Started(12))
        {
            Transform cannon = play.Find<Cannon>().transform;
            float Angle() => Mathf.Repeat(cannon.eulerAngles.z, 360);
            var angles = new List<float>();
            for (int frame = 0; frame < 180; frame++, play.host.Step())
                angles.Add(Angle());
            // Mathf.Repeat keeps the angles in [0, 360), so a swing around 180 is not split at 0.
            // Over 180 frames it reaches 176 and 184. After firing, the angle stays where it was.
            Assert.Equal(176f, angles.Min(), 2);
            Assert.Equal(184f, angles.Max(), 2);
            play.Do("hold 0.1");
            float fired = Angle();
            play.Do("wait 1");
            Assert.Equal(fired, Angle());
        }
    }

    [Fact]
    public void BannerShowsWhilePlayingAndHidesOtherwise()
    {
        using var play = Play.Started();
        // The banner is shown on starting play, hidden on pause and shown again after the resume
        // countdown.
        Assert.Equal(1, play.Count("ad: banner shown"));
        play.Do("click pause\nwait 0.1");
        Assert.Equal(1, play.Count("ad: banner hidden"));
        play.Do("click resume\nwait 1.6");
        Assert.Equal(2, play.Count("ad: banner shown"));
    }
}
