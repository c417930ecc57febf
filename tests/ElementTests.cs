/*
 * Checks each element kind by starting a Play session at the level that holds it, driving the game
 * with HoverUntil, Until and Do scripts, and then asserting on positions, element states, logged
 * sounds and bonus state. Each session is opened in a using declaration so that it is disposed
 * when the test ends. Firework.chargedPercentage is static and serves as a clock: waiting for it
 * to reach a fraction stops a hover run at a known point. The frame-count arithmetic assumes 60
 * frames per game second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using States = GameElement.GameElementStates;

/// <summary>Each element kind in its example level, met on the hover path or by straying.</summary>
public class ElementTests
{
    [Fact]
    public void FakeSunTurnsIntoASunWhereItStood()
    {
        using var play = Play.Started(2);
        FakeSun fake = play.Find<FakeSun>();
        Assert.Null(play.Find<Sun>());
        // The fake sun's sound is logged at volume 0.00. Waiting until it has been logged once
        // stops the run right at the moment the fake gives way to a real sun.
        play.HoverUntil(() => play.Count("sound: fake (volume 0.00)") == 1);
        Assert.Equal(new Vector3(0, 1), play.Find<Sun>().transform.position);
        Assert.Equal(fake.transform.position, play.Find<Sun>().transform.position);
        // The fake is left in Dying instead of being removed, so its position can still be
        // compared with the new sun's.
        Assert.Equal(States.Dying, fake.elementState);
    }

    [Fact]
    public void MoonChainSpawnsEachNextMoonThenTheSunFromItsLastEntryInReversedOrder()
    {
        using var play = Play.Started(3);
        Moon first = play.Find<Moon>();
        play.HoverUntil(() => first.elementState == States.Dying);
        // The newest moon is last in the collection, so Last() picks the spawned one and not the
        // first moon.
        Moon second = play.All<Moon>().Last();
        Assert.Equal(new Vector3(0, -0.25f), second.transform.position);
        Assert.Equal(1, second.iteration);
        Assert.Null(play.Find<Sun>());
        play.HoverUntil(() => second.elementState == States.Dying);
        Assert.Equal(new Vector3(0, 1), play.Find<Sun>().transform.position);
        // The chain stops at two moons: when the second moon dies it spawns the sun at (0, 1) and
        // no third moon.
        Assert.Equal(2, play.All<Moon>().Count);
    }

    [Fact]
    public void AnElementLoadedWithNoCameraStaysWhereItWasPlaced()
    {
        using var play = Play.Started();
        // The sun is built by hand instead of coming from a level, so no camera has placed it.
        // OnElementSceneLoaded must then leave the position (0, 3) as it is.
        Sun sun = new GameObject("Sun").AddComponent<Sun>();
        sun.transform.position = new Vector3(0, 3);
        sun.OnElementSceneLoaded();
        Assert.Equal(new Vector3(0, 3), sun.transform.position);
    }

    [Fact]
    public void LaserKillsOnlyWhileActiveAndTheEndlessOneAlways()
    {
        using var play = Play.Started(4);
        // This first run passes the laser before it has turned on, so the firework rises above 4.5
        // and stays Active.
        play.Do("hold 1.8");
        Assert.True(play.Firework.transform.position.y > 4.5f);
        Assert.Equal(States.Active, play.Firework.elementState);

        // The second and third loads of Level4 are the reloads that follow each death, so each
        // block starts on a fresh copy of the level.
        play.Until(() => play.Count("scene loaded: Level4") == 2);
        Laser laser = play.Find<Laser>();
        // The run waits until the laser is fully Active before taking the firework, so the 1.3 s
        // hold that follows flies into the live beam.
        play.HoverUntil(() => laser.m_laserState == Laser.LaserStates.Active, 1f, 5f);
        Firework firework = play.Firework;
        play.Do("hold 1.3");
        Assert.NotEqual(States.Active, firework.elementState);
        Assert.True(Firework.chargedPercentage < 1);

        play.Until(() => play.Count("scene loaded: Level4") == 3);
        // A short wait, a 0.1 s tap and then falling time. The firework must still die before
        // reaching half charge.
        play.Do("wait 0.6\nhold 0.1\nwait 1.5");
        Assert.NotEqual(States.Active, play.Firework.elementState);
        Assert.True(Firework.chargedPercentage < 0.5f);
    }

    [Fact]
    public void LaserCyclesIdleAppearingActiveDisappearingAndDamagesExactlyWhileFullyShown()
    {
        using var play = Play.Started(4);
        Laser laser = play.Find<Laser>();
        var states = new List<Laser.LaserStates>();
        play.HoverUntil(() =>
        {
            // Damage is checked only after charging starts, and then only on frames where the
            // sprite alpha is exactly 1, which is when isDamage must be true.
            if (Firework.chargedPercentage > 0)
                Assert.Equal(laser.GetComponent<SpriteRenderer>().color.a == 1f, laser.isDamage);
            // Only changes of state are recorded, so the list is the cycle in order, with each
            // state appearing once per visit.
            if (states.Count == 0 || states.Last() != laser.m_laserState)
                states.Add(laser.m_laserState);
            return Firework.chargedPercentage >= 0.9f;
        });
        Assert.Equal(new[] { Laser.LaserStates.Idle, Laser.LaserStates.Appearing, Laser.LaserStates.Active, Laser.LaserStates.Disappearing, Laser.LaserStates.Idle },
            states);
    }

    [Fact]
    public void DamageCannonThrowsBallsAtTheFireworkAndABallKills()
    {
        using var play = Play.Started(5);
        DamageCannon cannon = play.Find<DamageCannon>();
        // The 3.5f argument is passed through to HoverUntil unchanged.
        play.HoverUntil(() => play.Find<DamageBall>() != null, 3.5f);
        // The aim is measured when the ball first appears, which is before it becomes Active and
        // is launched.
        Vector3 aim = play.Firework.transform.position - cannon.transform.position;
        DamageBall ball = play.Find<DamageBall>();
        play.HoverUntil(() => ball.elementState == States.Active, 3.5f);
        Vector2 velocity = ball.GetComponent<Rigidbody2D>().velocity;
        Assert.Equal(1f, velocity.magnitude, 3);
        // This is the cosine between the ball's unit velocity and the aim. Above 0.99 means within
        // about 8 degrees of a straight shot at the firework.
        Assert.True((velocity.x * aim.x + velocity.y * aim.y) / aim.magnitude > 0.99f);
        Firework firework = play.Firework;
        play.HoverUntil(() => firework.elementState != States.Active, 3.5f);
        Assert.True(Firework.chargedPercentage < 1);
    }

    [Fact]
    public void PortalsSpinAndTakeTheFireworkToTheExitToFlyOnFromThere()
    {
        using var play = Play.Started(6);
        EnterPortal enter = play.Find<EnterPortal>();
        float enterAngle = enter.transform.eulerAngles.z, exitAngle = enter.exitPortal.transform.eulerAngles.z;
        // The frame count from here drives the expected spin. At 50 degrees per second and 60
        // frames per second, 120 frames give 100 degrees.
        int start = Engine.frame;
        play.Do("hold 1.5");
        Firework firework = play.Firework;
        // The fake sound marks entry into the portal. The shrinking scale and then a y below 0
        // trace the firework reappearing at the exit.
        play.Until(() => play.Count("sound: fake (volume 0.00)") == 1);
        play.Until(() => firework.transform.localScale.x < 0.5f);
        play.Until(() => firework.transform.position.y < 0);
        // The exit portal's position becomes the firework's initialPosition, and the flight
        // continues from it.
        Assert.Equal(enter.exitPortal.transform.position, firework.initialPosition);
        Assert.InRange(firework.transform.position.y, -2f, -1.9f);
        play.Do("wait 0.3");
        Assert.True(firework.transform.position.y > -1.5f);
        float turned = 50f * (Engine.frame - start) / 60f;
        // Mathf.Repeat folds the angle difference into [0, 360). The entry portal turns with
        // increasing z and the exit turns the other way, which is why the second check subtracts
        // in the reverse order.
        Assert.Equal(turned, Mathf.Repeat(enter.transform.eulerAngles.z - enterAngle, 360), 1);
        Assert.Equal(turned, Mathf.Repeat(exitAngle - enter.exitPortal.transform.eulerAngles.z, 360), 1);
    }

    [Fact]
    public void ImmunityBonusBreaksHazardsForItsTime()
    {
        using var play = Play.Started(7);
        // The first element marked isDamage is taken as the hazard that the immunity bonus should
        // break.
        GameElement hazard = play.All<GameElement>().First(e => e.isDamage);
        play.HoverUntil(() => play.Count("sound: break (volume 0.00)") == 1);
        Assert.Equal(1, play.Count("sound: bonus (volume 1.00)"));
        Assert.Equal(States.Dying, hazard.elementState);
        Assert.Equal(States.Active, play.Firework.elementState);
        // GetContacts fills only as many slots as there are contacts and leaves the rest null. The
        // firework's collider must be absent from all of them.
        var contacts = new Collider2D[10];
        hazard.GetComponent<Collider2D>().GetContacts(contacts);
        Assert.DoesNotContain(play.Firework.GetComponent<Collider2D>(), contacts);
        Assert.True(play.Controller.ActiveBonus(GameController.GameBonuses.Immunity));
        play.Do("wait 1");
        Assert.False(play.Controller.ActiveBonus(GameController.GameBonuses.Immunity));
    }

    [Fact]
    public void SlowBonusHalvesTimeForItsUnscaledTimeAndItsAnimatorStopsWhileNotPlaying()
    {
        using var play = Play.Started(8);
        Animator animator = play.Find<SlowBonus>().GetComponent<Animator>();
        // Pausing must stop the bonus's animator (speed 0). Resuming, followed by the 1.6 s resume
        // countdown, must restart it at speed 1.
        play.Do("click pause\nwait 0.1");
        Assert.Equal(0f, animator.speed);
        play.Do("click resume\nwait 1.6");
        Assert.Equal(1f, animator.speed);
        play.HoverUntil(() => play.Count("sound: bonus (volume 1.00)") == 1, 4f);
        play.Do("wait 0.3");
        // The waits after pickup total 0.95 s while the bonus is still on and 1.05 s once it is
        // off. Time.timeScale returns to 1 within 0.3 s after that.
        Assert.Equal(0.5f, Time.timeScale);
        play.Do("wait 0.65");
        Assert.True(play.Controller.ActiveBonus(GameController.GameBonuses.Slow));
        play.Do("wait 0.1");
        Assert.False(play.Controller.ActiveBonus(GameController.GameBonuses.Slow));
        play.Do("wait 0.3");
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void NaftaSpinsWithItsHazards()
    {
        using var play = Play.Started(9);
        Nafta nafta = play.Find<Nafta>();
        play.HoverUntil(() => Firework.chargedPercentage >= 0.5f);
        float angle = nafta.transform.eulerAngles.z;
        // At half charge the nafta has turned between 11 and 13 degrees.
        Assert.InRange(angle, 11f, 13f);
        // Child 1 is one unit from the centre along the nafta's angle. Atan2 gives the arm's
        // direction in degrees, which has to match the rotation.
        Vector3 arm = nafta.transform.GetChild(1).position - nafta.transform.position;
        Assert.Equal(angle, Mathf.Atan2(arm.y, arm.x) * Mathf.Rad2Deg, 1);
        Assert.Equal(1f, arm.magnitude, 2);
    }

    [Fact]
    public void MovingHazardSwingsOnItsSineAndRotatingOneTracesItsEllipse()
    {
        using var play = Play.Started(10);
        // The first element flagged as moving is the mover, and the first flagged as rotating is
        // the rotor.
        GameElement mover = play.All<GameElement>().First(e => e.moving), rotor = play.All<GameElement>().First(e => e.rotating);
        var xs = new List<float>();
        play.HoverUntil(() =>
        {
            xs.Add(mover.transform.position.x);
            Assert.Equal(3f, mover.transform.position.y, 3);
            Vector3 p = rotor.transform.position;
            // The rotor must stay on an ellipse centred at (-3, 1), with an x radius of 1 and a y
            // radius of 0.5 (0.25 is 0.5 squared). For example, (-3, 1.5) gives 0 + 0.25 / 0.25 =
            // 1.
            Assert.Equal(1f, (p.x + 3) * (p.x + 3) + (p.y - 1) * (p.y - 1) / 0.25f, 2);
            return Firework.chargedPercentage >= 0.9f;
        });
        Assert.Equal(2f, xs.Min(), 2);
        Assert.Equal(4f, xs.Max(), 2);
        // Consecutive x steps must shrink below 0.001 somewhere, which happens as the sine slows
        // near its turning points at 2 and 4.
        Assert.Contains(xs.Zip(xs.Skip(1), (a, b) => Math.Abs(b - a)), step => step < 0.001f);
    }

    [Fact]
    public void LinearMovementReachesBothEndsAtAnEvenPace()
    {
        using var play = Play.Started(10);
        GameElement mover = play.All<GameElement>().First(e => e.moving);
        // The movement type is switched in the middle of play, after the level has loaded with its
        // sine setting.
        mover.m_movementType = GameElement.ElementMovementType.Linear;
        var xs = new List<float>();
        play.HoverUntil(() =>
        {
            xs.Add(mover.transform.position.x);
            return Firework.chargedPercentage >= 0.9f;
        });
        Assert.Equal(2f, xs.Min(), 2);
        Assert.Equal(4f, xs.Max(), 2);
        // Frames with no movement are skipped, and so are positions within 0.05 of the ends at 2
        // and 4. Every other step must be exactly 1/60, so the mover covers one unit per second at
        // 60 frames per second.
        Assert.All(xs.Zip(xs.Skip(1)).Where(p => p.First != p.Second && Math.Abs(p.First - 3) < 0.95f),
            p => Assert.Equal(1f / 60, Math.Abs(p.Second - p.First), 4));
    }

    [Fact]
    public void UfoFliesTowardTheFirework()
    {
        using var play = Play.Started(11);
        UFO ufo = play.Find<UFO>();
        play.HoverUntil(() => Firework.chargedPercentage >= 0.3f);
        Vector3 before = ufo.transform.position;
        float distance = (play.Firework.transform.position - before).magnitude;
        play.HoverUntil(() => Firework.chargedPercentage >= 0.5f);
        // Between 30% and 50% charge the UFO travels 0.5 units. Its gap to the firework must
        // shrink by more than 0.3, so it moves toward the firework and not merely alongside it.
        Assert.Equal(0.5f, (ufo.transform.position - before).magnitude, 2);
        Assert.True((play.Firework.transform.position - ufo.transform.position).magnitude < distance - 0.3f);
    }

    [Fact]
    public void BonusesPulseInSize()
    {
        using var play = Play.Started(8);
        Transform bonus = play.Find<SlowBonus>().transform;
        var scales = new List<float>();
        play.HoverUntil(() =>
        {
            scales.Add(bonus.localScale.x);
            return Firework.chargedPercentage >= 0.3f;
        });
        Assert.Equal(1.25f, scales.Max(), 2);
        // The first 60 samples are skipped before the minimum is taken, so the check looks at the
        // pulse after it is under way. The size then swings between 1 and 1.25.
        Assert.Equal(1f, scales.Skip(60).Min(), 2);
    }
}
