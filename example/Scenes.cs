using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// The game's scenes, built in code as the editor's scene files would hold them: the warning scene,
/// GameScene and Level1 to Level60. Art and sound are blank placeholders. Level positions are
/// authored as in the editor: GameElement lowers a root's y by the camera's orthographic size (5),
/// so the cannon at y 1 stands at -4 and the sun at y 6 at 1. UI positions are screen pixels.
/// </summary>
public class Scenes
{
    /// <summary>
    /// Levels repeat the twelve layouts in turn: Level1, Level13 and Level49 get layout 1, and
    /// Level60 gets layout 12.
    /// </summary>
    public const string WarningScene = "WarningScene";
    public const int LevelCount = 60;
    public const int Layouts = 12;

    /// <summary>Where the sun, or what becomes the sun, stands above the cannon (layout 12 has it below).</summary>
    public static readonly Vector3 SunSpot = new Vector3(0, 6);

    public readonly Dictionary<string, Button> buttons = new Dictionary<string, Button>();
    public readonly Dictionary<string, Canvas> canvases = new Dictionary<string, Canvas>();
    public Text warningText;
    public GameController controller;
    public PostProcessingProfile profile;
    public Material background, grid, japanese;
    public SpriteRenderer smiley;

    readonly int m_testLevel;

    public Scenes(int testLevel)
    {
        m_testLevel = testLevel;
        Engine.RegisterScene(WarningScene, BuildWarning);
        Engine.RegisterScene("GameScene", BuildGame);
        for (int n = 1; n <= LevelCount; n++)
        {
            // Levels repeat the twelve layouts in turn: Level1, Level13 and Level49 get layout 1,
            // and Level60 gets layout 12.
            int layout = (n - 1) % Layouts + 1;
            // Each pass has its own layout variable for the lambda to keep. A lambda capturing the
            // loop's n would see 61 once the loop has ended.
            Engine.RegisterScene("Level" + n, () => BuildLevel(layout));
        }
    }

    void BuildWarning()
    {
        var script = Make("WarningText", 540, 960).AddComponent<WarningTextScript>();
        script.warningSceneController = Make("WarningSceneController").AddComponent<WarningSceneController>();
        warningText = script.GetComponent<Text>();
        warningText.text = "WARNING: this game has flashing lights";
    }

    void BuildGame()
    {
        GameObject cameraObject = Make("Main Camera");
        Camera camera = cameraObject.AddComponent<Camera>();
        // Level positions depend on this 5. A root's y is lowered by it, so another size would
        // move every element, cannon and sun alike.
        camera.orthographicSize = 5f;
        profile = new PostProcessingProfile();
        cameraObject.AddComponent<PostProcessingBehaviour>().profile = profile;
        var effects = cameraObject.AddComponent<CameraPostProcessingEffects>();
        Make("EventSystem").AddComponent<EventSystem>();

        // Off until GDPRController has the player's consent.
        GameObject controllerObject = Make("GameController");
        controllerObject.SetActive(false);
        controller = controllerObject.AddComponent<GameController>();
        controller.sceneCamera = camera;
        controller.inputController = Make("InputController").AddComponent<InputController>();
        controller.levelCount = LevelCount;
        controller.testLevel = m_testLevel;
        effects.gameController = controller;

        controller.gameCanvas = MakeCanvas("game");
        controller.scoreText = MakeText("Score", controller.gameCanvas, 540, 1800);
        controller.highscoreText = MakeText("Best", controller.gameCanvas, 540, 1700);
        MakeButton("pause", controller.gameCanvas, 1000, 1840, controller.PauseButtonPressed).gameObject.AddComponent<VCRButtonUpdate>();
        MakeButton("skip", controller.gameCanvas, 980, 160, controller.SkipButtonPressed);
        MakeButton("prev", controller.gameCanvas, 100, 160, controller.PrevButtonPressed);
        controller.pausedCanvas = MakeCanvas("paused");
        controller.pauseScoreText = MakeText("PauseScore", controller.pausedCanvas, 540, 1400);
        MakeButton("resume", controller.pausedCanvas, 540, 1100, controller.PauseContinue);
        MakeButton("replay", controller.pausedCanvas, 540, 900, controller.ReplayPressed);
        MakeButton("credits", controller.pausedCanvas, 540, 700, controller.CreditsPressed);
        controller.resumeCanvas = MakeCanvas("resume");
        controller.continueCanvas = MakeCanvas("continue");
        MakeButton("continue", controller.continueCanvas, 540, 1000, controller.ContinueGamePressed);
        MakeButton("no-thanks", controller.continueCanvas, 540, 700, controller.NotThanksButtonPressed);
        controller.creditsCanvas = MakeCanvas("credits");
        MakeButton("credits-back", controller.creditsCanvas, 100, 1840, controller.PrevCreditsButtonPressed);

        var gdpr = Make("GDPRController").AddComponent<GDPRController>();
        gdpr.controller = controllerObject;
        Canvas consent = MakeCanvas("consent");
        gdpr.GDPRCanvas = consent.gameObject;
        MakeButton("accept", consent, 540, 800, gdpr.OnAcceptPressed);
        MakeButton("privacy", consent, 540, 600, gdpr.PrivacyPolicyButtonPressed);

        var sfx = Make("SFXController").AddComponent<SFXController>();
        sfx.launchClip = new AudioClip { name = "launch" };
        sfx.explodeClip = new AudioClip { name = "explode" };
        sfx.fakeClip = new AudioClip { name = "fake" };
        sfx.breakDamageClip = new AudioClip { name = "break" };
        sfx.bonusClip = new AudioClip { name = "bonus" };
        sfx.continueClip = new AudioClip { name = "continue" };

        var scroller = Background("Background", background = new Material()).AddComponent<OffsetScroller>();
        scroller.scrollSpeed = 0.05f;
        scroller.gameController = controller;
        grid = new Material();
        // The grid texture repeats four times vertically. The other materials keep the default
        // scale of 1.
        grid.SetTextureScale("_MainTex", new Vector2(1, 4));
        var heightScroller = Background("Grid", grid).AddComponent<HeightOffsetScroller>();
        heightScroller.scrollSpeed = 0.2f;
        heightScroller.gameController = controller;
        Background("JapaneseText", japanese = new Material()).AddComponent<JapaneseText>().gameController = controller;
        var smileyScript = Make("Smiley").AddComponent<SmileyScript>();
        smileyScript.gameController = controller;
        smiley = smileyScript.GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// A cannon below the sun spot (on layout 12 above the sun, upside down) and one kind of element,
    /// each on the path up to the sun or beside it, so that holding the firework on the sun wins the level.
    /// </summary>
    void BuildLevel(int layout)
    {
        // These are built anew on each call, so each level scene gets prefabs of its own.
        Firework firework = Prefab<Firework>("Firework", 0.25f);
        firework.teleportable = true;
        firework.explosionMaterials = new[] { new Material(), new Material(), new Material() };
        // The sun prefab is built for every layout, but only layouts 2 and 3 hand it on, since
        // there the sun appears later.
        Sun sun = Prefab<Sun>("Sun", 1f);

        // At y 1 the cannon stands at world -4, five units under the sun at world 1.
        Cannon cannon = Element<Cannon>("Cannon", 0, 1, 0.5f);
        cannon.fireworkPrefab = firework;
        // These children sit at the cannon's own origin, so they move and turn with it when layout
        // 12 flips it.
        Make("CannonSprite", 0, 0, cannon.transform).AddComponent<SpriteRenderer>();
        // Adding the ParticleSystem brings its ParticleSystemRenderer along, and that is what
        // GetComponent finds here.
        Make("CannonParticles", 0, 0, cannon.transform).AddComponent<ParticleSystem>().GetComponent<ParticleSystemRenderer>().sharedMaterial = new Material();
        // Layouts 2 and 3 start with no sun. On layout 12 the sun stands at y 4 (world -1), five
        // units below the cannon's y 9 (world 4).
        if (layout != 2 && layout != 3)
            Element<Sun>("Sun", SunSpot.x, layout == 12 ? 4 : SunSpot.y, 1f);

        switch (layout)
        {
            case 1:
                // A radius of 0 gives a 6 by 1 trigger box in place of a circle. y 9 is world 4,
                // above the sun.
                Element<FirstTutorialText>("TutorialText", 0, 9, 0, new Vector2(6, 1)).GetComponent<TextMesh>().text = "TAP to launch";
                break;
            case 2:
                var fakeSun = Element<FakeSun>("FakeSun", SunSpot.x, SunSpot.y, 1f);
                fakeSun.sunPrefab = sun;
                // The real sun takes the fake sun's own spot.
                fakeSun.sunPosition = SunSpot;
                break;
            case 3:
                var moon = Element<Moon>("Moon", 0, 3.5f, 0.5f);
                moon.moonPrefab = Prefab<Moon>("Moon", 0.5f);
                moon.sunPrefab = sun;
                moon.reverseProps = true;
                // The entries step down by 1.25, from the sun spot at 6 to 3.5, where the moon
                // stands at first.
                moon.moonProps = new[]
                {
                    new Moon.MoonProperty { position = SunSpot },
                    new Moon.MoonProperty { position = new Vector3(0, 4.75f) },
                    new Moon.MoonProperty { position = new Vector3(0, 3.5f) },
                };
                break;
            case 4:
                // A radius of 0 makes a trigger box 6 wide and 0.3 high, at world 4, above the
                // sun.
                var laser = Element<Laser>("Laser", 0, 9, 0, new Vector2(6, 0.3f));
                laser.timeInactive = 2f;
                laser.timeActive = 1.5f;
                // y 0 is world -5, one unit under the cannon.
                Element<Laser>("FloorLaser", 0, 0, 0, new Vector2(6, 0.3f)).m_laserState = Laser.LaserStates.Infinte;
                break;
            case 5:
                var damageCannon = Element<DamageCannon>("DamageCannon", 1.5f, 9.8f, 0.4f);
                damageCannon.damageBallPrefab = Prefab<DamageBall>("DamageBall", 0.2f);
                // This is set on the prefab, so balls cloned from it carry the flag.
                damageCannon.damageBallPrefab.isDamage = true;
                damageCannon.followPlayer = true;
                damageCannon.timeToThrow = 1f;
                damageCannon.throwIntensity = 1f;
                break;
            case 6:
                var enter = Element<EnterPortal>("EnterPortal", 0, 9.5f, 0.4f);
                enter.gameObject.AddComponent<PortalRotate>().isEnterPortal = true;
                // The exit is a plain GameElement at y 3, between the cannon and the sun.
                enter.exitPortal = Element<GameElement>("ExitPortal", 0, 3f, 0.4f);
                enter.exitPortal.gameObject.AddComponent<PortalRotate>();
                break;
            case 7:
                var immunity = Element<ImmunityBonus>("ImmunityBonus", 0, 2.8f, 0.3f);
                immunity.isBonus = true;
                // Climbing from the cannon at y 1, the firework reaches the immunity bonus at 2.8
                // before the hazard at 4.
                Element<GameElement>("Hazard", 0, 4f, 0.3f).isDamage = true;
                break;
            case 8:
                Element<SlowBonus>("SlowBonus", 0, 8.5f, 0.3f).isBonus = true;
                break;
            case 9:
                var nafta = Element<Nafta>("Nafta", 3, 6, 0.5f);
                // These are children of the Nafta, so x -1 and 1 are offsets from its x 3, putting
                // them at 2 and 4. They are not roots, so their y is not lowered.
                Element<GameElement>("NaftaHazard", -1, 0, 0.3f, default, nafta.transform).isDamage = true;
                Element<GameElement>("NaftaHazard", 1, 0, 0.3f, default, nafta.transform).isDamage = true;
                break;
            case 10:
                var mover = Element<GameElement>("MovingHazard", 3, 8, 0.3f);
                mover.isDamage = mover.moving = true;
                mover.m_movementType = GameElement.ElementMovementType.Sine;
                // The element starts at x 3, midway between these ends at x 2 and 4.
                mover.startPosition = new Vector3(2, 8);
                mover.endPosition = new Vector3(4, 8);
                mover.timeToMove = 2f;
                var rotor = Element<GameElement>("RotatingHazard", -3, 6, 0.3f);
                rotor.isDamage = rotor.rotating = true;
                rotor.rotationRadiusX = 1f;
                rotor.rotationRadiusY = 0.5f;
                rotor.rotationTime = 4f;
                break;
            case 11:
                var ufo = Element<UFO>("UFO", -4, 9.5f, 0.4f);
                ufo.isDamage = true;
                ufo.speed = 0.5f;
                break;
            case 12:
                // Upside down: the cannon hangs above the sun and fires down.
                cannon.transform.localPosition = new Vector3(0, 9);
                cannon.transform.rotation = Quaternion.AngleAxis(180f, Vector3.forward);
                cannon.reverseScreen = true;
                cannon.cannonRotating = true;
                cannon.rotateType = Cannon.CannonRotateType.Sine;
                // This gives a sway of 4 degrees either side of the 180 set above.
                cannon.startDegrees = 176f;
                cannon.endDegrees = 184f;
                cannon.timeToRotate = 1f;
                break;
        }
    }

    static GameObject Make(string name, float x = 0, float y = 0, Transform parent = null)
    {
        var gameObject = new GameObject(name);
        // Setting the parent keeps the world position, so the x and y set after it are local to
        // the parent.
        if (parent != null)
            gameObject.transform.parent = parent;
        gameObject.transform.localPosition = new Vector3(x, y);
        return gameObject;
    }

    /// <summary>A trigger circle of the radius, or else a trigger box of the size, with a blank sprite.</summary>
    static T Element<T>(string name, float x, float y, float radius, Vector2 box = default, Transform parent = null) where T : GameElement
    {
        GameObject gameObject = Make(name, x, y, parent);
        // A radius of zero or less picks the box. With the box left at its default, it has size
        // zero.
        if (radius > 0)
            gameObject.AddComponent<CircleCollider2D>().radius = radius;
        else
            gameObject.AddComponent<BoxCollider2D>().size = box;
        // Whichever collider was added is the one found here.
        gameObject.GetComponent<Collider2D>().isTrigger = true;
        gameObject.AddComponent<SpriteRenderer>().sprite = new Sprite();
        // T is added last, once the collider and sprite are already on the object.
        return gameObject.AddComponent<T>();
    }

    /// <summary>
    /// The element is built at the origin, and T is looked up again on the object Engine.Prefab
    /// returns.
    /// </summary>
    static T Prefab<T>(string name, float radius) where T : GameElement => Engine.Prefab(Element<T>(name, 0, 0, radius).gameObject).GetComponent<T>();

    static GameObject Background(string name, Material material)
    {
        GameObject gameObject = Make(name);
        gameObject.AddComponent<MeshRenderer>().sharedMaterial = material;
        return gameObject;
    }

    /// <summary>Only the game canvas is on screen until the scripts say otherwise.</summary>
    Canvas MakeCanvas(string name)
    {
        // The indexer replaces a canvas of the same name instead of throwing.
        Canvas canvas = canvases[name] = Make(name).AddComponent<Canvas>();
        canvas.gameObject.SetActive(name == "game");
        return canvas;
    }

    static Text MakeText(string name, Canvas canvas, float x, float y)
    {
        Text text = Make(name, x, y, canvas.transform).AddComponent<Text>();
        text.text = "0";
        return text;
    }

    Button MakeButton(string name, Canvas canvas, float x, float y, Action onClick)
    {
        GameObject gameObject = Make(name, x, y, canvas.transform);
        gameObject.AddComponent<Image>().size = new Vector2(160, 160);
        // A repeated name replaces the earlier button. Buttons and canvases are kept apart, so
        // "continue", "resume" and "credits" each name one of both.
        Button button = buttons[name] = gameObject.AddComponent<Button>();
        button.onClick.AddListener(onClick);
        return button;
    }
}
