/*
 * Coordinates a round of play. StartGame readies the player, waits one second, triggers the
 * camera's "GetReady" animation, waits another second, then spawns and starts GameManager.
 * RestartGame sometimes shows an interstitial ad first, then resets camera rig, player and ground,
 * destroys every "Penguin"-tagged object and starts again. GameOver acts only on its first call
 * per round: a win plays a particle at the camera rig and reports the score when it ends, while a
 * loss reports at once.
 */
using TeltaNix.Audio;
using TeltaNix.Bridge;
using TeltaNix.Manager;
using TeltaNix.Utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameController : Singleton<GameController> {
    public Animator cameraAnimator;
    public Spawner spawner;
    public MovingGroundManager movingGround;

    public ParticleSystem winningParticle;
    public ParticleSystem losingParticle;

    private bool isOver;

    private PlayerController playerController;
    // Start is called before the first frame update
    void Start() {
        playerController = PlayerController.instance;
    }

    public void StartGame() {
        if (AudioPlayer.IsInstanceExists) {
            AudioPlayer.instance.PlaySFX(1f);
        }
        StartCoroutine(StartGameCoroutine());
    }

    public void RestartGame() {
        if (AudioPlayer.IsInstanceExists) {
            AudioPlayer.instance.PlaySFX(1f);
        }
        // Integer Random.Range excludes its maximum, giving 0 to 3, so a ready ad shows on about
        // one restart in four; the callback continues the flow whether or not the ad succeeded.
        if (AdsManager.IsInstanceExists && AdsManager.instance.IsInterstitialAdReady() && Random.Range(0, 4) == 0) {
            AdsManager.instance.ShowInterstitialAd((bool success) => {
                RestartGameFlow();
            });
        }
        else {
            RestartGameFlow();
        }
    }

    private void RestartGameFlow() {
        CameraRig.instance.Reset();
        playerController.GetReady();
        movingGround.Reset();
        foreach (var obj in GameObject.FindGameObjectsWithTag("Penguin")) {
            Destroy(obj);
        }
        if (GameManager.IsInstanceExists) {
            GameManager.instance.StartGame();
        }
        if (spawner != null) {
            spawner.Spawn();
        }
        // Clearing the flag here re-arms GameOver for the new round.
        isOver = false;
    }

    public void GameOver(bool win) {
        if (isOver) return;
        isOver = true;
        if (win) {
            var particle = Instantiate(winningParticle, CameraRig.instance.particleSpawnPoint);
            particle.transform.localPosition = Vector3.zero;
            particle.Play();
            // The particle is destroyed and the winning canvas invoked after the same duration, so
            // the score appears as the effect ends.
            Destroy(particle.gameObject, particle.main.duration);
            Invoke("ActivateWinningCanvas", particle.main.duration);
        }
        else {
            ActivateLosingCanvas();
        }
    }

    private IEnumerator StartGameCoroutine() {
        playerController.GetReady();
        yield return new WaitForSeconds(1f);
        if (cameraAnimator != null) {
            cameraAnimator.SetTrigger("GetReady");
        }
        yield return new WaitForSeconds(1f);
        if (spawner != null) {
            spawner.Spawn();
        }
        if (GameManager.IsInstanceExists) {
            GameManager.instance.StartGame();
        }
    }

    private void ActivateWinningCanvas() {
        // The score is the camera rig's x position at that moment.
        GameManager.instance.Score(CameraRig.instance.transform.position.x);
        GameManager.instance.GameOver(true);
    }

    private void ActivateLosingCanvas() {
        GameManager.instance.GameOver(false);
    }
}
