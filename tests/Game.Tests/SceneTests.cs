/*
 * Checks scene flow and the game manager's bookkeeping: boot and the opening, the starter scene,
 * intro and restart, pause and outside links, scene-load events, and the saving of scores, levels
 * and stars. Tests boot scene 0 or enter the game scene through the base class, then advance time
 * with the engine. Results are read from printed output, from static events counted by Raised, and
 * from the player data manager.
 */
using TeltaNix.Audio;
using TeltaNix.GameSave;
using TeltaNix.Manager;
using TeltaNix.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SceneTests : GameTest
{
    [Fact]
    public void BootStartsTheServicesAndTheOpeningOffersSkipOnceSeen()
    {
        // The billing init call shows up in the boot log because the Android object only prints
        // its calls.
        Assert.Contains("currentActivity.initProducts(com.minigames.penguin.noads|)", Printed(Boot));
        Assert.True(AudioPlayer.instance.musicSource.isPlaying);
        OpenningController openning = Find<OpenningController>();
        Assert.False(openning.skipButton.activeSelf);
        // On a first run the skip button appears about two seconds after the first step is
        // confirmed: not yet at 1.9 s, but by 2.1 s.
        openning.ConfirmStep1();
        Engine.Run(1.9f);
        Assert.False(openning.skipButton.activeSelf);
        Engine.Run(0.2f);
        Assert.True(openning.skipButton.activeSelf);

        // Relaunch keeps the save folder, so the second boot offers skip at once.
        Relaunch();
        Boot();
        openning = Find<OpenningController>();
        Assert.True(openning.skipButton.activeSelf);
        int loads = Raised(a => DALDANOManager.SceneLoaded += a, a => DALDANOManager.SceneLoaded -= a, () =>
        {
            // Entering twice still loads the game scene only once.
            openning.EnterGame();
            openning.EnterGame();
            Engine.Run(0.2f);
        });
        Assert.Equal(1, loads);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void StarterLoadsTheGameSceneAfterAFifthOfASecond()
    {
        Boot();
        Engine.RegisterScene(2, "Boot", () => Program.Make("Starter").AddComponent<Starter>());
        SceneManager.LoadScene(2);
        // The starter scene is still active at 0.2 s and has moved on to the game scene by 0.3 s.
        Engine.Run(0.2f);
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
        Engine.Run(0.1f);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void GameSceneShowsTheIntroUntilSkippedThenLevelAndBest()
    {
        EnterGame(false);
        GameManager game = GameManager.instance;
        Assert.True(game.introCanvas.gameObject.activeSelf);
        Assert.False(game.started);
        game.SkipIntro();
        Engine.Run(1f);
        Assert.False(game.introCanvas.gameObject.activeSelf);
        Assert.True(game.gameCanvas.gameObject.activeSelf);
        Assert.Equal("Level 1", game.gameLevelText.text);
        Assert.Equal("0 m", game.bestScoreText.text);

        // Restart reloads the scene, and the new manager starts straight away without the intro.
        game.RestartGame();
        Engine.Run(0.3f);
        Assert.NotSame(game, GameManager.instance);
        Assert.True(GameManager.instance.started);
        Assert.False(GameManager.instance.introCanvas.gameObject.activeSelf);
    }

    [Fact]
    public void GameManagerButtonsPauseLeaveAndOpen()
    {
        EnterGame();
        GameManager game = GameManager.instance;
        game.SetPause();
        // While paused, timeElapsed does not grow; after resuming, 0.5 s adds 0.5.
        float elapsed = game.timeElapsed;
        Engine.Run(0.5f);
        Assert.Equal(elapsed, game.timeElapsed);
        game.SetResume();
        Engine.Run(0.5f);
        Assert.Equal(elapsed + 0.5f, game.timeElapsed, 2);
        Assert.Contains("OpenURL http://www.minigames.example", Printed(game.MoreGame));
        Assert.Contains("currentActivity.requestRate()", Printed(game.LikeGame));

        // With home set to the game scene, leaving reloads it behind the loading screen, which is
        // up after one step and gone by 0.5 s.
        game.homeSceneId = 1;
        game.LeaveGame();
        Engine.Step();
        Assert.True(LoadingScreen.instance.canvas.gameObject.activeSelf);
        Engine.Run(0.5f);
        Assert.False(LoadingScreen.instance.canvas.gameObject.activeSelf);
        Assert.True(GameManager.instance.started);
        Assert.NotSame(game, GameManager.instance);
    }

    [Fact]
    public void SceneLoadsReportSceneLoadedOrLoadingComplete()
    {
        Boot();
        int loaded = Raised(a => DALDANOManager.SceneLoaded += a, a => DALDANOManager.SceneLoaded -= a, () =>
        {
            DALDANOManager.instance.LoadSceneByName("Game");
            Engine.Run(0.1f);
        });
        Assert.Equal(1, loaded);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        int completed = Raised(a => LoadingScreen.LoadingComplete += a, a => LoadingScreen.LoadingComplete -= a, () =>
        {
            // The load with both flags set goes through the loading screen and is counted by
            // LoadingComplete.
            DALDANOManager.instance.LoadSceneByName("Openning", true, true);
            Engine.Run(0.5f);
        });
        Assert.Equal(1, completed);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void GameOverKeepsBestHistoryAndLevel()
    {
        EnterGame();
        GameManager game = GameManager.instance;
        game.Score(12f);
        game.GameOver(true);
        Assert.Equal(2, game.level);
        Assert.Equal("12 m", game.winningScoreText.text);
        Assert.True(game.newRecordObject.activeSelf);

        // After a win the score carries into the next round: 12 stays, 3 more makes the best 15 on
        // the loss screen.
        game.StartGame();
        Assert.Equal(12f, game.score);
        game.Score(3f);
        game.GameOver(false);
        Assert.Equal("15 m", game.losingBestScoreText.text);
        Assert.Equal(2, game.level);

        game.StartGame();
        // After a loss the score starts again from 0, so a win of 5 is no record against 15, and
        // the counter shows three games.
        Assert.Equal(0f, game.score);
        game.Score(5f);
        game.GameOver(true);
        Assert.False(game.newRecordObject.activeSelf);
        Assert.Equal("15 m", game.winningBestScoreText.text);
        Assert.Equal(3, PlayerDataManager.instance.GetUserPref("MINI_GAME_COUNTER").value);
    }

    [Fact]
    public void SetStarsKeepsTheBestStarsOfEachLevel()
    {
        EnterGame();
        PlayerDataManager data = PlayerDataManager.instance;
        GameManager.instance.SetStars(2);
        // Progress holds one star digit per level, level 1 first: a saved "13" becomes "23" for 2
        // stars at level 1, a lower 1 leaves it unchanged, and at level 3 a 1 is appended to give
        // "231".
        Assert.Equal("2", data.GetProgress());
        data.SaveProgress("13");
        GameManager.instance.SetStars(2);
        Assert.Equal("23", data.GetProgress());
        GameManager.instance.SetStars(1);
        Assert.Equal("23", data.GetProgress());
        data.GetUserPref("GAME_LEVEL").value = 3;
        GameManager.instance.SetStars(1);
        Assert.Equal("231", data.GetProgress());
    }
}
