/*
 * Drives one mini-game round inside its scene: it reads per-game saved values, shows an optional
 * intro, tracks score and elapsed time, and shows a win or lose canvas at the end. Start loads
 * prefs from PlayerDataManager, keyed by gameName except the shared level key, and waits for game
 * code to subscribe before raising GameInit. A scene-loaded event calls StartGame, which may play
 * the intro; GameStarted then resets the round and raises GameStart once the game canvas has faded
 * in. Game code reports points through Score and ends the round with GameOver, which saves the
 * data.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TeltaNix.UI;
using TeltaNix.Utils;
using TeltaNix.Audio;
using TeltaNix.Bridge;
using TeltaNix.GameSave;
using TeltaNix.Localization;

namespace TeltaNix.Manager {
    
    public class GameManager : Singleton<GameManager> {

        public string scoreFormat;
        public int homeSceneId;

        [Header("Game Setting")]
        public string gameName = "MINI_GAME";
        public bool startOnSceneLoad = true;
        /// <summary>
        /// When set, a new round starts from the score kept by the last win, so scores carry over
        /// between won levels; a loss resets that score to 0.
        /// </summary>
        public bool inheritHistory = true;
        public bool showIntro = true;
        /// <summary>
        /// With this set, the intro is skipped once SkipIntro has stored 1 in the intro pref.
        /// </summary>
        public bool oneTimeIntro = true;
        /// <summary>
        /// If false, the intro stays up until SkipIntro is called.
        /// </summary>
        public bool autoFadeOut = true;
        
        [Header("Info Canvas")]
        public FadingCanvas introCanvas;
        public Button introSkipButton;

        [Header("Game Canvas")]
        public FadingCanvas gameCanvas;
        public Text gameLevelText;
        public ScoreBoard scoreBoard;
        public Text bestScoreText;

        [Header("Winning Canvas")]
        public FadingCanvas winningCanvas;
        public GameObject nativeAdReserveObject;
        public Text winningScoreText;
        public Text winningBestScoreText;
        public GameObject newRecordObject;

        [Header("Losing Canvas")]
        public FadingCanvas losingCanvas;
        public Text losingScoreText;
        public Text losingBestScoreText;

        public static event Action GameInit;
        public static event Action GameStart;
        public static event Action GamePause;
        public static event Action GameResume;
        public static event Action GameWin;

        private UserPref scorePref;
        private UserPref historyScorePref;
        private UserPref counterPref;
        private UserPref gameLevelPref;
        private UserPref showIntroPref;

        /// <summary>
        /// Shared by all games because its key has no gameName prefix; it starts at 1 and increases
        /// on each win.
        /// </summary>
        public int level {
            get { return (int) gameLevelPref.value; }
        }
        public bool paused { get; private set; }
        public bool started { get; private set; }
        public bool over { get; private set; }
        public float timeElapsed { get; private set; }
        public float score { get; private set; }
        public float bestScore { get; private set; }
        public int counter {
            get { 
                if (counterPref != null) {
                    return (int) counterPref.value;
                }
                return 0;
            }
        }

        private const string GAME_LEVEL = "GAME_LEVEL";
        private const string SCORE_SUFFIX = "_SCORE";
        private const string HISTORY_SCORE_SUFFIX = "_HISTORY_SCORE";
        private const string COUNTER_SUFFIX = "_COUNTER";
        private const string INTRO_SKIP_SUFFIX = "_INTRO_SKIP";

        private const string LOCALIZATION_GAME_LEVEL_SUFFIX = "_GAME_LEVEL";
        private const string INTRO_TIPS_SUFFIX = "_INTRO_TIPS";
        private const string INTRO_CONFIRM_SUFFIX = "_INTRO_CONFIRM";

        /// <summary>
        /// Loads build index 0 and stops when no PlayerDataManager exists, since every pref below
        /// comes from it.
        /// </summary>
        IEnumerator Start () {
            if (!PlayerDataManager.IsInstanceExists) {
                SceneManager.LoadScene(0);
                yield break;
            }
            started = false;
            paused = true;
            gameLevelPref = PlayerDataManager.instance.GetUserPref(GAME_LEVEL, 1f);
            counterPref = PlayerDataManager.instance.GetUserPref(gameName + COUNTER_SUFFIX, 0f);
            scorePref = PlayerDataManager.instance.GetUserPref(gameName + SCORE_SUFFIX, 0f);
            showIntroPref = PlayerDataManager.instance.GetUserPref(gameName + INTRO_SKIP_SUFFIX, 0f);
            bestScore = scorePref.value;
            historyScorePref = PlayerDataManager.instance.GetUserPref(gameName + HISTORY_SCORE_SUFFIX, 0f);
            introCanvas.gameObject.SetActive(false);
            gameCanvas.gameObject.SetActive(false);

            // Waits frame by frame until game code subscribes to GameInit or GameStart; if only
            // GameStart has listeners, GameInit is not raised.
            while (GameInit == null && GameStart == null) {
                yield return new WaitForEndOfFrame();
            }
            if (GameInit != null) {
                GameInit();
            }
        }

        /// <summary>
        /// Both the manager's direct event and the loading screen's completion start the round,
        /// which covers loads with and without a loading screen.
        /// </summary>
        void OnEnable () {
            DALDANOManager.SceneLoaded += OnSceneLoaded;
            LoadingScreen.LoadingComplete += OnSceneLoaded;
        }

        void OnDisable () {
            DALDANOManager.SceneLoaded -= OnSceneLoaded;
            LoadingScreen.LoadingComplete -= OnSceneLoaded;
        }

        /// <summary>
        /// Time accumulates only while unpaused; GameOver pauses first, so the logged timeElapsed
        /// stops at the end of play.
        /// </summary>
        void Update () {
            if (!paused) {
                timeElapsed += Time.deltaTime;
            }
        }

        void OnSceneLoaded () {
            if (!startOnSceneLoad) {
                return;
            }
            StartGame();
        }

        bool ShowIntro () {
            if (introCanvas == null) {
                return false;
            }
            if (!showIntro) {
                return false;
            }
            if (oneTimeIntro && showIntroPref.value == 1) {
                return false;
            }
            return true;
        }

        public void StartGame () {
            if (ShowIntro()) {
                if (introSkipButton != null) {
                    introSkipButton.interactable = false;
                }
                // The skip button stays disabled while the intro fades in over 0.1 s; autoFadeOut
                // then fades it out over 2 s and starts the round.
                introCanvas.FadeIn(0.1f, () => {
                    if (autoFadeOut) {
                        introCanvas.FadeOut(2f, () => {
                            GameStarted();
                        }, true);
                    }
                });
            } else {
                GameStarted();
            }
        }

        /// <summary>
        /// Adds to the running score rather than replacing it; GameStarted uses this to seed the
        /// carried history score.
        /// </summary>
        public void Score (float score) {
            this.score += score;
            if (scoreBoard != null) {
                scoreBoard.UpdateScore(this.score);
            }
        }

        /// <summary>
        /// Ends the round: it pauses, counts a play, logs time and score, then updates prefs. A win
        /// raises the level, keeps the score for the next round and may set a new best. A loss
        /// clears the carried score but can still set a best. All changes are saved at the end.
        /// </summary>
        public void GameOver (bool win) {
            over = true;
            SetPause();
            gameCanvas.FadeOut();
            counterPref.value ++;
            if (ServicesManager.IsInstanceExists) {
                ServicesManager.instance.LogEvent(gameName, "timeElapsed", timeElapsed);
                ServicesManager.instance.LogEvent(gameName, "gameScore", score);
            }
            if (win) {
                gameLevelPref.value ++;
                historyScorePref.value = score;
                // The comparison is strict, so equalling the best does not show the record marker.
                bool newRecord = bestScore < score;
                if (newRecord) {
                    bestScore = score;
                    scorePref.value = score;
                }
                if (GameWin != null) {
                    GameWin();
                }
                if (nativeAdReserveObject != null) {
                    nativeAdReserveObject.SetActive(false);
                }
                if (winningScoreText != null) {
                    winningScoreText.text = string.Format(scoreFormat, score);
                }
                if (winningBestScoreText != null) {
                    winningBestScoreText.text = string.Format(scoreFormat, bestScore);
                }
                if (newRecordObject != null) {
                    newRecordObject.SetActive(newRecord);
                }
                winningCanvas.FadeIn();
            } else {
                historyScorePref.value = 0;
                if (bestScore < score) {
                    bestScore = score;
                    scorePref.value = score;
                }
                if (losingScoreText != null) {
                    losingScoreText.text = string.Format(scoreFormat, score);
                }
                if (losingBestScoreText != null) {
                    losingBestScoreText.text = string.Format(scoreFormat, bestScore);
                }
                losingCanvas.FadeIn();
            }
            PlayerDataManager.instance.SaveData();
        }

        /// <summary>
        /// Progress holds one digit per level, level n at index n-1, and keeps only the highest
        /// stars. Example: progress "32", level 3, 2 stars gives "322"; progress "312", level 2, 3
        /// stars gives "332"; a lower count leaves it unchanged.
        /// </summary>
        public void SetStars (int stars) {
            var progress = PlayerDataManager.instance.GetProgress();
            if (progress.Length < level) {
                progress += new StringBuilder().Append(stars);
            } else {
                var progressStars = int.Parse(progress.Substring(level - 1, 1));
                if (progressStars < stars) {
                    var progressLeft = new StringBuilder(progress.Substring(0, level - 1)).Append(stars);
                    if (progress.Length != level) {
                        progressLeft.Append(progress.Substring(level));
                    }
                    progress = progressLeft.ToString();
                }
            }
            PlayerDataManager.instance.SaveProgress(progress);
        }

        /// <summary>
        /// Stores the skip so oneTimeIntro hides the intro next time, then starts the round after a
        /// 0.5 s fade.
        /// </summary>
        public void SkipIntro () {
            if (showIntroPref != null) {
                showIntroPref.value = 1;
                PlayerDataManager.instance.SaveData();
            }
            if (AudioPlayer.IsInstanceExists) {
                AudioPlayer.instance.PlaySFX(1f);
            }
            introCanvas.FadeOut(0.5f, () => {
                GameStarted();
            }, true);
        }

        public void SetPause () {
            paused = true;
            if (GamePause != null) {
                GamePause();
            }
        }

        public void SetResume () {
            paused = false;
            if (GameResume != null) {
                GameResume();
            }
        }

        public void LeaveGame () {
            if (AudioPlayer.IsInstanceExists) {
                AudioPlayer.instance.PlaySFX(0.7f);
            }
            if (DALDANOManager.IsInstanceExists) {
                DALDANOManager.instance.LoadSceneById(homeSceneId, true, true);
            }
        }

        public void MoreGame () {
            if (AudioPlayer.IsInstanceExists) {
                AudioPlayer.instance.PlaySFX(1f);
            }
            if (ServicesManager.IsInstanceExists) {
                ServicesManager.instance.OpenURL("http://www.minigames.example");
            }
        }

        /// <summary>
        /// Reloads the active scene by build index, with a loading screen and a possible
        /// interstitial.
        /// </summary>
        public void RestartGame () {
            if (AudioPlayer.IsInstanceExists) {
                AudioPlayer.instance.PlaySFX(1f);
            }
            if (DALDANOManager.IsInstanceExists) {
                DALDANOManager.instance.LoadSceneById(SceneManager.GetActiveScene().buildIndex, true, true);
            }
        }

        public void LikeGame () {
            if (ServicesManager.IsInstanceExists) {
                StoreManager.instance.RequestReview();
            }
        }

        /// <summary>
        /// Resets the round state and unpauses. The score starts at 0 and then takes the carried
        /// history score when inheritHistory is set. GameStart fires only after the 0.2 s game
        /// canvas fade-in.
        /// </summary>
        void GameStarted () {
            started = true;
            over = false;
            paused = false;
            timeElapsed = 0;
            score = 0;
            if (inheritHistory) {
                Score(historyScorePref.value);
            } else {
                Score(0);
            }
            if (gameLevelText != null) {
                // The localized format is looked up under gameName + "_GAME_LEVEL", with the level
                // as its first placeholder.
                gameLevelText.text = string.Format(LocalizationManager.instance.GetLocalizedValue(gameName + LOCALIZATION_GAME_LEVEL_SUFFIX), level);
            }
            if (bestScoreText != null) {
                bestScoreText.text = string.Format(scoreFormat, scorePref.value);
            }
            gameCanvas.FadeIn(0.2f, () => {
                if (GameStart != null) {
                    GameStart();
                }
            });
        }

    }
}
