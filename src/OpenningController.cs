/*
 * Runs the opening sequence. Start triggers the player's "Openning" animation, and the public
 * methods advance steps, play sounds and load the game scene. Entering the game or calling
 * EnableButton stores 1 under the FIRST_TIME_PLAY preference. When DALDANOManager raises
 * GameReady, the skip button is shown only if that stored value is nonzero.
 */
using TeltaNix.Audio;
using TeltaNix.GameSave;
using TeltaNix.Manager;
using TeltaNix.Utils;
using UnityEngine;

public class OpenningController : MonoBehaviour {
    public Animator openningPlayerAnimator;
    public GameObject skipButton;
    public AudioClip cheerClip;

    private Animator animator;
    /// <summary>
    /// Preference key shared by every read and write of the first-play flag.
    /// </summary>
    private const string FIRST_TIME_PLAY = "FIRST_TIME_PLAY";
    private bool entering;

    // Start is called before the first frame update
    void Start() {
        animator = GetComponent<Animator>();
        if(openningPlayerAnimator != null) {
            openningPlayerAnimator.SetTrigger("Openning");
        }
    }

    private void OnEnable() {
        // Pairing this with the removal in OnDisable keeps the static event from holding a handler
        // for a disabled or destroyed controller.
        DALDANOManager.GameReady += OnGameReady;
    }

    private void OnDisable() {
        DALDANOManager.GameReady -= OnGameReady;
    }

    public void EnableButton() {
        skipButton.SetActive(true);
        if (PlayerDataManager.IsInstanceExists) {
            var data = PlayerDataManager.instance.GetUserPref(FIRST_TIME_PLAY);
            data.value = 1;
            PlayerDataManager.instance.SaveData();
        }
    }

    public void EnterGame() {
        // Guards against repeated presses loading the scene more than once; nothing here clears
        // it.
        if (entering) return;
        entering = true;
        if (AudioPlayer.IsInstanceExists) {
            AudioPlayer.instance.PlaySFX(1f);
        }
        if (PlayerDataManager.IsInstanceExists) {
            var data = PlayerDataManager.instance.GetUserPref(FIRST_TIME_PLAY);
            data.value = 1;
            PlayerDataManager.instance.SaveData();
        }
        DALDANOManager.instance.LoadSceneById(1);
    }

    public void ConfirmStep1() {
        if (AudioPlayer.IsInstanceExists) {
            AudioPlayer.instance.PlaySFX(1f);
        }
        if (animator != null) {
            animator.SetTrigger("ConfirmStep1");
        }
    }

    public void PlayerAnimation(string name) {
        if(openningPlayerAnimator != null) {
            openningPlayerAnimator.SetTrigger(name);
        }
    }

    public void Cheer() {
        if(AudioPlayer.IsInstanceExists) {
            AudioPlayer.instance.PlaySFX(cheerClip, 1f);
        }
    }

    private void OnGameReady() {
        // Hidden first and shown only when the stored flag is nonzero; without a PlayerDataManager
        // it stays hidden.
        skipButton.SetActive(false);
        if (PlayerDataManager.IsInstanceExists) {
            var data = PlayerDataManager.instance.GetUserPref(FIRST_TIME_PLAY);
            if(data.value != 0) {
                skipButton.SetActive(true);
            }
        }
    }
}
