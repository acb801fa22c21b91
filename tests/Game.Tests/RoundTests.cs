/*
 * Drives whole rounds in the game scene through the engine's frame loop and checks what the round
 * controller, player, club, penguins, camera rig, moving ground and slow motion leave behind.
 * Every test starts from EnterGame, so the intro is already skipped. Time then moves on through
 * Engine.Run, Step or Until, and results are read from public fields, tags, found objects, and
 * private fields read by reflection. SwingAt is the shared way to land a real hit.
 */
using System.Linq;
using TeltaNix.Manager;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RoundTests : GameTest
{
    /// <summary>Starts a round and swings as the falling penguin passes the height.</summary>
    private static void SwingAt(float height)
    {
        GameController.instance.StartGame();
        // The penguin must exist, be below the height and be falling, so the swing meets it on the
        // way down rather than on its rise; Until fails the test if this is not reached within its
        // default 30 seconds.
        Until(() => Find<Penguin>() != null && Find<Penguin>().transform.position.y < height && Find<Penguin>().GetComponent<Rigidbody>().velocity.y < 0f);
        PlayerController.instance.OnPointerDown();
        PlayerController.instance.OnPointerUp();
    }

    [Fact]
    public void StartGameReadiesThePlayerAndSpawnsThePenguinTwoSecondsLater()
    {
        EnterGame();
        Recorder camera = GameController.instance.cameraAnimator.gameObject.AddComponent<Recorder>();
        GameController.instance.cameraAnimator.AddClipEvent("GetReady", 0f, "Record", "GetReady");
        GameController.instance.StartGame();
        // 1.9 s is just short of the two-second spawn delay, so the GetReady clip event has fired
        // but no penguin exists yet; the next 0.2 s crosses the delay.
        Engine.Run(1.9f);
        Assert.Equal(new[] { "GetReady" }, camera.calls);
        Assert.Empty(GameObject.FindGameObjectsWithTag("Penguin"));
        Engine.Run(0.2f);
        Assert.Single(GameObject.FindGameObjectsWithTag("Penguin"));
        // A press now starts a charge, which shows that StartGame readied the player; before
        // GetReady a press is ignored.
        PlayerController.instance.OnPointerDown();
        Assert.True(PlayerController.instance.charging);
    }

    [Fact]
    public void UnhitPenguinBouncesIntoThePoolAndLoses()
    {
        EnterGame();
        // Seeds a stored history score of 4, which the loss screen should show as "4 m" before the
        // stored value is reset to 0.
        TeltaNix.GameSave.PlayerDataManager.instance.GetUserPref("MINI_GAME_HISTORY_SCORE").value = 4f;
        GameController.instance.StartGame();
        Engine.Run(2.1f);
        // jumpCount is private, so it is read by reflection.
        Assert.InRange(Field<int>(Find<Penguin>(), "jumpCount"), 1, 3);
        GameManager game = GameManager.instance;
        Until(() => game.over);
        Assert.True(game.losingCanvas.gameObject.activeSelf);
        Assert.Equal("4 m", game.losingScoreText.text);
        Assert.Equal(0f, TeltaNix.GameSave.PlayerDataManager.instance.GetUserPref("MINI_GAME_HISTORY_SCORE").value);
        // After a loss a press no longer starts a charge.
        PlayerController.instance.OnPointerDown();
        Assert.False(PlayerController.instance.charging);
    }

    [Fact]
    public void ChargeSwingsOnReleaseOrAtFullChargeAndWaitsBetweenSwings()
    {
        EnterGame();
        PlayerController player = PlayerController.instance;
        Club club = Find<Club>();
        player.OnPointerDown();
        Assert.False(player.charging);
        player.GetReady();
        Engine.Run(0.1f);
        player.OnPointerDown();
        Engine.Run(0.5f);
        // Half a second of holding gives a progress of 0.5 to two decimals, so a full charge takes
        // about one second.
        Assert.Equal(0.5f, player.chargeProgess, 2);
        Assert.Same(club.chargeClip, club.GetComponent<AudioSource>().clip);
        player.OnPointerUp();
        Assert.Equal(0f, player.chargeProgess);
        Engine.Run(0.2f);
        // After the release with no penguin in reach, the club's audio has moved from the charge
        // clip to the miss clip.
        Assert.Same(club.missClip, club.GetComponent<AudioSource>().clip);
        player.OnPointerDown();
        Assert.False(player.charging);
        // A press 0.2 s after the swing is refused, and one 1.3 s after it is accepted, so the
        // wait between swings ends somewhere in between.
        Engine.Run(1.1f);
        player.OnPointerDown();
        Assert.True(player.charging);
        // Held 0.96 s it is still charging, and at 1.02 s it has swung by itself, matching the
        // one-second full charge.
        Engine.Run(0.96f);
        Assert.True(player.charging);
        Engine.Run(0.06f);
        Assert.False(player.charging);
    }

    [Fact]
    public void TimedSwingLaunchesThePenguinWithSlowMotionAndTheCameraFollows()
    {
        EnterGame();
        // 1.6 is a height at which the falling penguin is hit.
        SwingAt(1.6f);
        Until(() => Find<FlyingPenguin>() != null, 0.2f);
        // The hit penguin is replaced, not reused: the plain Penguin is gone once the
        // FlyingPenguin appears.
        Assert.Null(Find<Penguin>());
        Assert.Equal("Perfect", CameraRig.instance.particleSpawnPoint.GetComponentInChildren<ParticleSystem>().name);
        Engine.Run(0.5f);
        Assert.True(Time.timeScale < 1f);
        Assert.True(CameraRig.instance.transform.position.x > 1f);
        // The camera rig tracks the flying penguin's x exactly.
        Assert.Equal(Find<FlyingPenguin>().transform.position.x, CameraRig.instance.transform.position.x);
    }

    [Theory]
    [InlineData(1.5f, 0.866f, 1f, "Perfect")]
    [InlineData(1.5f, 0.3f, 0.7f, "Great")]
    [InlineData(1.5f, 2f, 0.4f, "Good")]
    [InlineData(1.5f, -0.5f, 0.5f, "Good")]
    public void ClubScoresTheHitAngle(float x, float y, float score, string particle)
    {
        EnterGame();
        Club club = Find<Club>();
        GameObject penguin = Object.Instantiate(Find<Spawner>().sphere);
        // The offset sets the penguin's angle from the hit point: 0.866 up and 1.5 forward is 30°,
        // which earns the full score and "Perfect"; about 11° gives 0.7, about 53° gives 0.4 and
        // about -18° gives 0.5.
        penguin.transform.position = club.hitPoint.position + new Vector3(x, y, 0f);
        // A radius of 10 exceeds every offset's distance here (at most 2.5).
        club.radius = 10f;
        club.Hit(10f, 0f);
        // With a hit of 10 the launch speed is 10 times the angle's score, for example 7 for
        // "Great".
        Assert.Equal(10f * score, Find<FlyingPenguin>().GetComponent<Rigidbody>().velocity.magnitude, 1);
        Assert.Equal(particle, CameraRig.instance.particleSpawnPoint.GetComponentInChildren<ParticleSystem>().name);
    }

    [Fact]
    public void FlightEndsInAWinScoredByTheCameraAfterTheParticle()
    {
        EnterGame();
        SwingAt(1.6f);
        // isOver is private, so it is read by reflection; at that point the manager's over flag is
        // still false, because the win is shown only after the particle.
        Until(() => Field<bool>(GameController.instance, "isOver"));
        GameManager game = GameManager.instance;
        Assert.False(game.over);
        Assert.Contains(Find<MovingGroundManager>().GetComponentsInChildren<Transform>(), t => t.name == "Decal");
        Engine.Run(1.1f);
        Assert.True(game.winningCanvas.gameObject.activeSelf);
        // The score is the camera's x with no decimals, for example "23 m" for 23.4.
        string score = string.Format("{0:0} m", CameraRig.instance.transform.position.x);
        Assert.Equal(score, game.winningScoreText.text);
        Assert.Equal(score, game.winningBestScoreText.text);
        // A first win is a new record and raises the level from 1 to 2.
        Assert.True(game.newRecordObject.activeSelf);
        Assert.Equal(2, game.level);
    }

    [Fact]
    public void FlyingPenguinFallingBelowTheWorldIsAWin()
    {
        EnterGame();
        FlyingPenguin penguin = Object.Instantiate(Find<Spawner>().sphere.GetComponent<Penguin>().flyingPenguin);
        // Placed at y -4 and moving sideways, the penguin ends the round within half a second.
        penguin.transform.position = new Vector3(0f, -4f, 8f);
        penguin.GetComponent<Rigidbody>().velocity = new Vector3(1f, 0f, 0f);
        Engine.Run(0.5f);
        Assert.True(Field<bool>(GameController.instance, "isOver"));
    }

    [Fact]
    public void RestartResetsCameraGroundAndPenguinsAndSpawnsANewOne()
    {
        EnterGame();
        Vector3 start = CameraRig.instance.transform.position;
        SwingAt(1.6f);
        Until(() => GameManager.instance.over);
        GameController.instance.RestartGame();
        Engine.Step();
        Assert.Equal(start, CameraRig.instance.transform.position);
        // Exactly one tagged penguin remains after the restart, and it is named plainly "Penguin".
        Assert.Equal(new[] { "Penguin" }, GameObject.FindGameObjectsWithTag("Penguin").Select(p => p.name));
        Assert.Equal(-40f, Find<MovingGroundManager>().lines[0].transform.position.x);
        Assert.False(GameManager.instance.over);
    }

    [Fact]
    public void PassedLineMovesAheadWithItsGroundReRolled()
    {
        EnterGame();
        MovingGroundManager ground = Find<MovingGroundManager>();
        Line rear = ground.lines[0];
        Transform[] decorations = rear.nearGround.root.GetComponentsInChildren<Transform>().Skip(1).ToArray();
        Assert.NotEmpty(decorations);
        // Moving the camera by one unit is enough to pass the rear line.
        CameraRig.instance.transform.position += new Vector3(1f, 0f, 0f);
        Engine.Step();
        // Five lines from -40 that end at 60 after one move are 20 apart: -40, -20, 0, 20, 40,
        // then 60.
        Assert.Equal(60f, rear.transform.position.x);
        Assert.Same(rear, ground.lines[4]);
        // The old decorations have been destroyed and new ones created in their place.
        Assert.All(decorations, d => Assert.True(d == null));
        Assert.NotEmpty(rear.nearGround.root.GetComponentsInChildren<Transform>().Skip(1));
        // Reset puts the moved line back at -40 and at index 0.
        ground.Reset();
        Assert.Equal(-40f, rear.transform.position.x);
        Assert.Same(rear, ground.lines[0]);
    }

    [Fact]
    public void SlowMotionFollowsItsCurveAndRefusesASecondRun()
    {
        EnterGame();
        // A physics step apart from the frame time must not change how long the curve plays.
        Time.fixedDeltaTime = 0.01f;
        // With curve 0 over 1 s, the time scale is at 0.2 after 0.4 s.
        SlowMotion.instance.Run(0, 1f);
        Engine.Run(0.4f);
        Assert.Equal(0.2f, Time.timeScale, 2);
        // A second run while the first is playing is refused: 1.2 s in, the scale is back near 1,
        // as the 1 s run ends, not a 10 s one.
        SlowMotion.instance.Run(1, 10f);
        Engine.Run(0.8f);
        Assert.True(Time.timeScale > 0.9f);
    }

    [Fact]
    public void TestScriptsFireTriggersAndMoveWhatTheCameraFollows()
    {
        EnterGame();
        Assert.Equal(DepthTextureMode.Depth, Camera.main.depthTextureMode);
        GameObject obj = new GameObject("AC");
        Animator animator = obj.AddComponent<Animator>();
        Recorder recorder = obj.AddComponent<Recorder>();
        animator.AddClipEvent("Wave", 0f, "Record", "Wave");
        TestAC ac = obj.AddComponent<TestAC>();
        ac.animator = animator;
        ac.name = obj.AddComponent<InputField>();
        ac.name.text = "Wave";
        // Triggering by the name typed into the field fires the clip event within one step.
        ac.Trigger();
        Engine.Step();
        Assert.Equal(new[] { "Wave" }, recorder.calls);

        new GameObject("Mover").AddComponent<TestMovingObject>().speed = 5f;
        Engine.Run(1f);
        // A speed of 5 moves the mover 5 units in a second, and the camera follows it to the
        // nearest unit.
        Assert.Equal(5f, Find<TestMovingObject>().transform.position.x, 1);
        Assert.Equal(Find<TestMovingObject>().transform.position.x, CameraRig.instance.transform.position.x, 0);

        // RunTest launches a flying penguin, which the camera then follows instead.
        Find<Spawner>().RunTest();
        Engine.Run(0.2f);
        Assert.True(CameraRig.instance.transform.position.x > 4f);
        Assert.Equal(Find<FlyingPenguin>().transform.position.x, CameraRig.instance.transform.position.x);
    }
}
