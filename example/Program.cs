// The start: does the engine's part and no more. It builds scenes 0 and 1 in code, as the scene files
// would hold them, loads scene 0, then reads typed commands as a player's taps:
//   wait S                    runs S seconds of frames
//   Type.Method [argument]    calls that public method of the live script of that type
// StoreManager.OnTransactionUpdated is refused: it is the billing side's report, not a tap.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TeltaNix.Audio;
using TeltaNix.Bridge;
using TeltaNix.Character;
using TeltaNix.Currency;
using TeltaNix.GameSave;
using TeltaNix.Localization;
using TeltaNix.Manager;
using TeltaNix.Tips;
using TeltaNix.UI;
using TeltaNix.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    /// <summary>
    /// Builds the scene table, loads scene 0 and then runs one command per input line until input
    /// ends. A failing command prints an error, and the loop goes on with the next line.
    /// </summary>
    public static void Main()
    {
        RegisterScenes();
        SceneManager.LoadScene(0);
        Engine.Step();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Blank or all-space lines are skipped without an echo, so only real commands appear
            // in the output.
            if (line.Trim().Length == 0) continue;
            // Each command is echoed with a leading "> " before it runs, so any output or error it
            // causes follows its own echo.
            Console.WriteLine("> " + line.Trim());
            try
            {
                Execute(line.Trim());
            }
            catch (Exception e)
            {
                // Reflection wraps an exception thrown inside the invoked method in an outer one,
                // so the inner message is printed when there is one. Errors raised by Execute
                // itself have no inner exception and print as they are.
                Console.WriteLine("error: " + (e.InnerException ?? e).Message);
            }
        }
    }

    private static void Execute(string line)
    {
        // Splits at the first space only, so words has one or two entries: the command, then the
        // rest of the line as one argument. For "AudioPlayer.PlaySFX 0.5" words is the command
        // plus "0.5"; for "X.Y a b" the argument is "a b" as a single string.
        string[] words = line.Split(new[] { ' ' }, 2);
        if (words[0] == "wait")
        {
            // Parsed with the invariant culture, so "wait 1.5" means one and a half seconds
            // whatever the machine's locale. A bare "wait" fails on words[1] and is reported as an
            // error.
            Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
            return;
        }
        if (words[0] == "StoreManager.OnTransactionUpdated") throw new ArgumentException("refused: only the billing side reports a transaction");
        string[] names = words[0].Split('.');
        // Only commands of exactly Type.Method form are looked up, by simple type name, among the
        // types of the assembly that holds GameManager. "a.b.c" or a single word gives null and
        // the unknown command error. If two types there share a name, the first one returned is
        // used.
        Type type = names.Length == 2 ? typeof(GameManager).Assembly.GetTypes().FirstOrDefault(t => t.Name == names[0]) : null;
        if (type == null) throw new ArgumentException("unknown command " + words[0]);
        // The method runs on the first live object of that type that is found; a type with no such
        // object in the loaded scenes fails here.
        Object script = Object.FindObjectOfType(type);
        if (script == null) throw new ArgumentException("no live " + names[0]);
        // Holds at most one argument, because the split above keeps at most two words.
        string[] args = words.Skip(1).ToArray();
        // Picks the first public method of that name that takes the given arguments as primitive
        // or string parameters and has defaults for the rest. For "AudioPlayer.PlaySFX 0.5",
        // PlaySFX(float) fits, but PlaySFX(AudioClip, float) does not, because AudioClip is
        // neither. With no argument, neither overload fits, since their parameters have no
        // defaults.
        MethodInfo method = type.GetMethods().FirstOrDefault(m => m.Name == names[1]
            && m.GetParameters().Length >= args.Length
            && m.GetParameters().Take(args.Length).All(p => p.ParameterType.IsPrimitive || p.ParameterType == typeof(string))
            && m.GetParameters().Skip(args.Length).All(p => p.IsOptional));
        if (method == null) throw new ArgumentException("unknown method " + words[0]);
        // Each given argument is converted to its parameter type with the invariant culture, so
        // "0.5" becomes 0.5f. Parameters past the given arguments receive their declared default
        // values. Text that does not convert throws, and Main prints the error.
        method.Invoke(script, method.GetParameters().Select((p, i) => i < args.Length
            ? Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture) : p.DefaultValue).ToArray());
    }

    /// <summary>
    /// Scene 0 is the opening and scene 1 is the game. The builder methods are passed as delegates
    /// for the engine to call, not called here.
    /// </summary>
    public static void RegisterScenes()
    {
        Engine.RegisterScene(0, "Openning", BuildOpenning);
        Engine.RegisterScene(1, "Game", BuildGame);
    }

    /// <summary>
    /// Creates a named object, optionally under a parent, at a position given in the parent's local
    /// space, or in world space when there is no parent.
    /// </summary>
    public static GameObject Make(string name, GameObject parent = null, float x = 0f, float y = 0f, float z = 0f)
    {
        GameObject obj = new GameObject(name);
        // Passing false keeps the new object's local values instead of its world pose, so the
        // position set next is measured from the parent.
        if (parent != null) obj.transform.SetParent(parent.transform, false);
        obj.transform.localPosition = new Vector3(x, y, z);
        return obj;
    }

    private static Text Label(string name, GameObject parent)
    {
        return Make(name, parent).AddComponent<Text>();
    }

    /// <summary>
    /// The active state is set before the FadingCanvas is added, so canvases that start hidden are
    /// inactive from the beginning. FadingCanvas.FadeIn activates them later.
    /// </summary>
    private static FadingCanvas Canvas(string name, GameObject parent, bool active)
    {
        GameObject obj = Make(name, parent);
        obj.SetActive(active);
        return obj.AddComponent<FadingCanvas>();
    }

    private static ParticleSystem Particle(string name, GameObject parent, float duration)
    {
        ParticleSystem particle = Make(name, parent).AddComponent<ParticleSystem>();
        // main is a struct handle. Setting duration on this local copy still writes to the
        // particle system, so nothing needs to be assigned back.
        ParticleSystem.MainModule main = particle.main;
        main.duration = duration;
        return particle;
    }

    private static Collider Box(GameObject obj, Vector3 center, Vector3 size)
    {
        Collider collider = obj.AddComponent<Collider>();
        collider.center = center;
        collider.size = size;
        return collider;
    }

    /// <summary>Scene 0, the opening: the managers, kept across scenes, and the intro.</summary>
    public static void BuildOpenning()
    {
        // The managers below call DontDestroyOnLoad on their object in Awake, and this object is a
        // scene root, so the whole Managers object outlives the switch to scene 1.
        GameObject managers = Make("Managers");
        GameObject prefabs = Make("Prefabs", managers);
        // Inactive, so every object made under it is inactive too.
        prefabs.SetActive(false);

        DALDANOSettings settings = ScriptableObject.CreateInstance<DALDANOSettings>();
        settings.marketUrl = "market://details?id=com.minigames.penguin";
        // Taken from the DIFFUSE_HOST environment variable when it is set; otherwise the settings'
        // own default is kept.
        settings.diffuseHost = Environment.GetEnvironmentVariable("DIFFUSE_HOST") ?? settings.diffuseHost;
        managers.AddComponent<DALDANOManager>().settings = settings;
        managers.AddComponent<PlayerDataManager>();
        PlayerLibrary library = managers.AddComponent<PlayerLibrary>();
        library.playerItems = new List<Player>
        {
            new Player { id = "CLASSIC", type = ItemType.FREE },
            new Player { id = "GOLD", type = ItemType.CURRENCY1, threshold = 100, key = "GOLD_UNLOCK" },
            new Player { id = "VETERAN", type = ItemType.LOGINS, threshold = 3 },
        };
        // Each player gets a model object and a portal object named after its id under the hidden
        // Prefabs root, for example GOLDModel and GOLDPortal.
        foreach (Player player in library.playerItems)
        {
            player.previewPrefab = Make(player.id + "Model", prefabs);
            player.portalPrefab = Make(player.id + "Portal", prefabs);
        }

        StoreManager store = managers.AddComponent<StoreManager>();
        store.iapProducts = new List<Product> { new Product { productId = "com.minigames.penguin.noads", price = "$0.99" } };
        store.maskButton = Make("StoreMask", managers).AddComponent<Button>();
        store.text = Label("Store", store.maskButton.gameObject);
        // The store mask and its label are built complete, then hidden.
        store.maskButton.gameObject.SetActive(false);

        managers.AddComponent<LocalizationManager>();
        TipsManager tips = managers.AddComponent<TipsManager>();
        // The tips dialog, its texts and its cancel button are built and then hidden.
        // TipsManager.ShowTips activates the dialog and fills the texts, and Close hides it again.
        tips.dialog = Make("TipsDialog", managers);
        tips.titleText = Label("TipsTitle", tips.dialog);
        tips.tipsText = Label("TipsText", tips.dialog);
        tips.confirmText = Label("TipsConfirm", tips.dialog);
        tips.cancelButton = Make("TipsCancelButton", tips.dialog).AddComponent<Button>();
        tips.cancelText = Label("TipsCancel", tips.cancelButton.gameObject);
        tips.dialog.SetActive(false);

        AudioPlayer audio = managers.AddComponent<AudioPlayer>();
        // Music and sound effects use two separate sources, each on its own child object.
        audio.musicSource = Make("Music", managers).AddComponent<AudioSource>();
        audio.sfxSource = Make("SFX", managers).AddComponent<AudioSource>();
        audio.buttonClip = new AudioClip { name = "Button" };

        LoadingScreen loading = managers.AddComponent<LoadingScreen>();
        // Starts inactive. LoadingScreen.ShowLoadingScreen fades it in, which activates it, and
        // OnSceneLoaded fades it out and deactivates it.
        loading.canvas = Canvas("LoadingCanvas", managers, false);
        loading.tipsText = Label("LoadingTips", loading.canvas.gameObject);

        managers.AddComponent<WWWManager>();
        managers.AddComponent<CurrencyManager>();
        managers.AddComponent<AdsManager>();
        managers.AddComponent<ServicesManager>();

        // A separate root outside Managers, so the managers' DontDestroyOnLoad does not carry the
        // intro into the game scene.
        GameObject openning = Make("Openning");
        Animator animator = openning.AddComponent<Animator>();
        // Three events on the ConfirmStep1 clip, at 0.5, 1 and 2 seconds, so EnableButton comes
        // last, after the swing and the cheer.
        animator.AddClipEvent("ConfirmStep1", 0.5f, "PlayerAnimation", "Swing");
        animator.AddClipEvent("ConfirmStep1", 1f, "Cheer");
        animator.AddClipEvent("ConfirmStep1", 2f, "EnableButton");
        OpenningController controller = openning.AddComponent<OpenningController>();
        controller.openningPlayerAnimator = Make("OpenningPlayer", openning).AddComponent<Animator>();
        controller.skipButton = Make("SkipButton", openning);
        controller.skipButton.AddComponent<Button>();
        controller.cheerClip = new AudioClip { name = "Cheer" };
    }

    /// <summary>Scene 1, the game: a swing timed as the penguin comes by hits it, and its final hop lands in the pool.</summary>
    public static void BuildGame()
    {
        GameObject prefabs = Make("Prefabs");
        prefabs.SetActive(false);

        // The rig starts at (0, 3, -10). CameraRig stores that position in Awake, follows a target
        // only along x, and returns to the stored position on Reset.
        GameObject rig = Make("CameraRig", null, 0f, 3f, -10f);
        CameraRig cameraRig = rig.AddComponent<CameraRig>();
        Animator cameraAnimator = rig.AddComponent<Animator>();
        GameObject mainCamera = Make("Main Camera", rig);
        // Tagged MainCamera so that lookups of the main camera by tag find it.
        mainCamera.tag = "MainCamera";
        mainCamera.AddComponent<EnableCameraDepthInForward>();
        // Placed under the rig, so the spawn point moves with it, 2 units above and 5 units ahead
        // of the rig's position.
        cameraRig.particleSpawnPoint = Make("ParticleSpawnPoint", rig, 0f, 2f, 5f).transform;

        SlowMotion slowMotion = Make("SlowMotion").AddComponent<SlowMotion>();
        // The first curve drops from 1 to 0.2 by 0.1, holds 0.2 until 0.8, and returns to 1 at the
        // end. The second dips to 0.5 at 0.2 and climbs back to 1 at the end.
        slowMotion.curves = new[]
        {
            new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.1f, 0.2f), new Keyframe(0.8f, 0.2f), new Keyframe(1f, 1f)),
            new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.2f, 0.5f), new Keyframe(1f, 1f)),
        };

        // The player stands at x = -2, left of the spawner at x = 0.
        GameObject player = Make("Player", null, -2f, 0f, 0f);
        Animator playerAnimator = player.AddComponent<Animator>();
        // Clip events: the charge ends 0.3 s into IsPointerDown, and in Attack the Hit event at
        // 0.1 s comes before AttackComplete at 0.5 s.
        playerAnimator.AddClipEvent("IsPointerDown", 0.3f, "ChargeEnd");
        playerAnimator.AddClipEvent("Attack", 0.1f, "Hit");
        playerAnimator.AddClipEvent("Attack", 0.5f, "AttackComplete");
        player.AddComponent<PlayerController>();
        GameObject clubObject = Make("Club", player);
        clubObject.AddComponent<AudioSource>();
        Club club = clubObject.AddComponent<Club>();
        // The club's hit point is offset by (0.5, -0.4, 0) from the club, with a radius of 2.
        club.hitPoint = Make("HitPoint", clubObject, 0.5f, -0.4f, 0f).transform;
        club.radius = 2f;
        club.missClip = new AudioClip { name = "Miss" };
        club.hitClip = new AudioClip { name = "Hit" };
        club.heavyHitClip = new AudioClip { name = "HeavyHit" };
        club.chargeClip = new AudioClip { name = "Charge" };
        club.chargeParticle = Particle("ChargeParticle", clubObject, 1f);
        club.hitParticle = Particle("HitParticle", clubObject, 1f);
        // The Good, Great and Perfect particles are made under the hidden Prefabs root, unlike the
        // charge and hit particles, which sit on the club.
        club.goodParticle = Particle("Good", prefabs, 1f);
        club.greatParticle = Particle("Great", prefabs, 1f);
        club.perfectParticle = Particle("Perfect", prefabs, 1f);

        // A template under the hidden root, tagged Penguin like the walking penguin; its trail
        // child starts disabled.
        GameObject flying = Make("FlyingPenguin", prefabs);
        flying.tag = "Penguin";
        FlyingPenguin flyingPenguin = flying.AddComponent<FlyingPenguin>();
        Box(flying, Vector3.zero, Vector3.one);
        flying.AddComponent<AudioSource>();
        Make("Trail", flying).AddComponent<TrailRenderer>().enabled = false;
        flyingPenguin.decay = Make("Decal", prefabs);
        flyingPenguin.initRotateSpeed = 360f;

        GameObject penguinObject = Make("Penguin", prefabs);
        penguinObject.tag = "Penguin";
        Penguin penguin = penguinObject.AddComponent<Penguin>();
        penguinObject.AddComponent<Rigidbody>();
        Box(penguinObject, Vector3.zero, Vector3.one);
        penguinObject.AddComponent<Animator>();
        penguinObject.AddComponent<AudioSource>();
        Particle("Splash", penguinObject, 1f);
        // The penguin template keeps a reference to the flying penguin template, and both stay
        // inside the inactive root.
        penguin.flyingPenguin = flyingPenguin;
        penguin.jumpClip = new AudioClip { name = "Jump" };
        penguin.waterClip = new AudioClip { name = "Water" };

        // The spawner sits at (0, 0.5, 0) and is handed both penguin templates.
        Spawner spawner = Make("Spawner", null, 0f, 0.5f, 0f).AddComponent<Spawner>();
        spawner.sphere = penguinObject;
        spawner.testPrefab = flying;

        GameObject pool = Make("Pool", null, 0f, 0.5f, 2.6f);
        pool.tag = "Poll";
        // With a 3 by 1 by 1 box centred on it, the pool covers x from -1.5 to 1.5 and z from 2.1
        // to 3.1, at height 0.5.
        Box(pool, Vector3.zero, new Vector3(3f, 1f, 1f));

        GameObject tree = Make("Tree", prefabs);
        GameObject cloud = Make("Cloud", prefabs);
        GameObject groundRoot = Make("MovingGround");
        MovingGroundManager movingGround = groundRoot.AddComponent<MovingGroundManager>();
        movingGround.width = 20f;
        // Five lines of width 20 are placed at x = (i - 2) * 20, that is -40, -20, 0, 20 and 40,
        // so together their 20-wide grounds span x from -50 to 50.
        movingGround.lines = new Line[5];
        for (int i = 0; i < 5; i++)
        {
            Line line = Make("Line" + i, groundRoot, (i - 2) * 20f).AddComponent<Line>();
            line.id = i;
            GameObject groundObject = Make("Ground", line.gameObject);
            groundObject.tag = "Ground";
            // The box is 20 wide to match movingGround.width. It is centred 0.5 below the ground
            // object and is 1 high, so its top lies at the object's origin.
            Box(groundObject, new Vector3(0f, -0.5f, 0f), new Vector3(20f, 1f, 10f));
            Ground ground = groundObject.AddComponent<Ground>();
            ground.root = Make("Root", groundObject).transform;
            ground.radius = 8f;
            ground.decorationPrefab = new[] { tree };
            ground.decorationCount = 3;
            ground.cloudPrefab = new[] { cloud };
            ground.cloudCount = 2;
            // Clouds are given heights between 8 and 12.
            ground.minHeight = 8f;
            ground.maxHeight = 12f;
            line.nearGround = ground;
            movingGround.lines[i] = line;
        }

        GameController gameController = Make("GameController").AddComponent<GameController>();
        gameController.cameraAnimator = cameraAnimator;
        gameController.spawner = spawner;
        gameController.movingGround = movingGround;
        gameController.winningParticle = Particle("Winning", prefabs, 1f);
        gameController.losingParticle = Particle("Losing", prefabs, 1f);

        GameManager gameManager = Make("GameManager").AddComponent<GameManager>();
        // "{0:0} m" rounds to a whole number, so a score of 12.7 shows as "13 m".
        gameManager.scoreFormat = "{0:0} m";
        // Scene 0 is the opening registered in RegisterScenes.
        gameManager.homeSceneId = 0;
        // The intro and game canvases start active, while the winning and losing canvases stay
        // inactive until they are faded in.
        gameManager.introCanvas = Canvas("IntroCanvas", null, true);
        gameManager.introSkipButton = Make("IntroSkipButton", gameManager.introCanvas.gameObject).AddComponent<Button>();
        gameManager.gameCanvas = Canvas("GameCanvas", null, true);
        gameManager.gameLevelText = Label("Level", gameManager.gameCanvas.gameObject);
        gameManager.scoreBoard = Make("Score", gameManager.gameCanvas.gameObject).AddComponent<ScoreBoard>();
        gameManager.bestScoreText = Label("Best", gameManager.gameCanvas.gameObject);
        gameManager.winningCanvas = Canvas("WinningCanvas", null, false);
        gameManager.nativeAdReserveObject = Make("NativeAd", gameManager.winningCanvas.gameObject);
        gameManager.winningScoreText = Label("WinScore", gameManager.winningCanvas.gameObject);
        gameManager.winningBestScoreText = Label("WinBest", gameManager.winningCanvas.gameObject);
        gameManager.newRecordObject = Make("NewRecord", gameManager.winningCanvas.gameObject);
        gameManager.losingCanvas = Canvas("LosingCanvas", null, false);
        gameManager.losingScoreText = Label("LoseScore", gameManager.losingCanvas.gameObject);
        gameManager.losingBestScoreText = Label("LoseBest", gameManager.losingCanvas.gameObject);

        // The preview UI fades its content through a FadingCanvas and holds currency texts, an
        // activate button and previous and next buttons. The preview and portal roots belong to a
        // separate PlayerPreview object.
        GameObject previewObject = Make("PlayerPreviewCanvas");
        PlayerPreviewController preview = previewObject.AddComponent<PlayerPreviewController>();
        GameObject content = Make("Content", previewObject);
        preview.contentCanvas = content.AddComponent<FadingCanvas>();
        preview.titleText = Label("Title", content);
        preview.tipsText = Label("ShipTips", content);
        preview.currency1 = Make("Currency1", content);
        preview.currencyText1 = Label("Gems", preview.currency1);
        preview.currency2 = Make("Currency2", content);
        preview.currencyText2 = Label("Cores", preview.currency2);
        preview.activateButton = Make("ActivateButton", content).AddComponent<Button>();
        preview.activateText = Label("Activate", preview.activateButton.gameObject);
        preview.prevButton = Make("PrevButton", content).AddComponent<Button>();
        preview.nextButton = Make("NextButton", content).AddComponent<Button>();
        PlayerPreview playerPreview = Make("PlayerPreview").AddComponent<PlayerPreview>();
        playerPreview.previewRoot = Make("PreviewRoot", playerPreview.gameObject).transform;
        playerPreview.portalRoot = Make("PortalRoot", playerPreview.gameObject).transform;
        preview.playerPreview = playerPreview;
    }
}
