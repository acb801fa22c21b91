/*
 * Drives a launched penguin through its flight and landing. Each LateUpdate ends the round as a
 * win through GameController once the body nearly stops or falls below y = -5. Otherwise it spins
 * the body about its Y axis with a spin scale that drains over time, and turns child trails on
 * after a short delay while it spins. Any collision stops the spin. A "Poll" hit also disables its
 * collider and plays the water effect, while a "Ground" hit replays its sound and leaves a decay
 * object at the contact point.
 */
using TeltaNix.Manager;
using TeltaNix.Utils;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class FlyingPenguin : MonoBehaviour {
    public ParticleSystem winningParticle;
    public ParticleSystem waterParticle;
    public GameObject decay;
    public float trailsDisplayDelay = 0.3f;
    public float initRotateSpeed;
    public float velociyValue;

    private float rotateSpeedScale = 5f;
    private TrailRenderer[] trails;
    private AudioSource audioSource;
    private Rigidbody rigBody;
    private float timer;

    /// <summary>
    /// Latches after the first end-of-round request so GameOver(true) is sent once, while spin and
    /// trail handling keep running.
    /// </summary>
    private bool isOver;

    // Start is called before the first frame update
    void Start() {
        audioSource = GetComponent<AudioSource>();            
        rigBody = GetComponent<Rigidbody>();
        trails = GetComponentsInChildren<TrailRenderer>();
        var animator = GetComponent<Animator>();
        if(animator != null) {
            animator.SetTrigger("Hit");
        }
    }

    // Update is called once per frame
    private void LateUpdate() {
        if(!isOver) {
            if(GetComponent<Rigidbody>().velocity.magnitude < 0.1f) {
                GameController.instance.GameOver(true);
                isOver = true;
                return;
            }
        }
        if (!isOver) {
            if (this.transform.position.y < -5f) {
                GameController.instance.GameOver(true);
                isOver = true;
                return;
            }
        }
        // Public mirror of the current speed, refreshed every frame after the end checks.
        velociyValue = GetComponent<Rigidbody>().velocity.magnitude;
        if (rotateSpeedScale > 0) {
            // Degrees per second are initRotateSpeed times the scale, which starts at 5 and falls
            // by one per second; with initRotateSpeed 100 the spin starts at 500 and stops after 5
            // seconds unless SetRotateScale raises it.
            this.transform.Rotate(new Vector3(0, initRotateSpeed * rotateSpeedScale * Time.deltaTime, 0f));
            // timer counts from the first LateUpdate, so trails appear once 0.3 s (the default)
            // have passed.
            if (timer >= trailsDisplayDelay) {
                foreach(var trail in trails) {
                    trail.enabled = true;
                }          
            }
        }
        else {
            // After the scale reaches zero, whether drained or zeroed by a collision, trails are
            // switched off every frame.
            foreach (var trail in trails) {
                trail.enabled = false;
            }
        }           
        timer += Time.deltaTime;
        rotateSpeedScale -= Time.deltaTime;
    }

    public void SetRotateScale(float scale) {
        rotateSpeedScale = scale;
    }

    private void OnCollisionEnter(Collision collision) {
        rotateSpeedScale = 0f;
        if (collision.gameObject.CompareTag("Poll")) {
            Debug.Log("flying penguin hit Poll.");
            // With its collider off, later contacts raise no further collision events.
            GetComponent<Collider>().enabled = false;
            if(waterParticle != null) {
                waterParticle.Play();
            }
        }else if(collision.gameObject.CompareTag("Ground")) {
            if (audioSource != null) {
                // Stopping first makes Play restart the clip from its beginning even if it is
                // still sounding.
                audioSource.Stop();
                audioSource.pitch = 1f;
                audioSource.Play();
            }
            // The decay object is parented to the hit object so it moves with it, sits at the
            // first contact point and has its up axis along the surface normal.
            var instance = GameObject.Instantiate(decay, collision.transform);
            instance.transform.position = collision.contacts[0].point;
            instance.transform.up = collision.contacts[0].normal;
        }
        
    }

    private void GameOver() {
        GameManager.instance.Score(CameraRig.instance.finalDistance);
        GameManager.instance.GameOver(true);
    }
}
