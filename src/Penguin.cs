/*
 * Hops a penguin a random number of times and reacts to what it lands on. Start picks a jump count
 * and makes a silent first jump, and each "Ground" collision calls Jump again. While the count is
 * positive a jump sets an upward velocity, at zero it tweens a final move, and below zero it does
 * nothing. A "Poll" hit ends the round: it flags PlayerController, plays water sound and
 * particles, then reports a loss.
 */
using UnityEngine;

public class Penguin : MonoBehaviour {
    public float jumpForce = 10f;
    public Vector3 finalJumpOffset = new Vector3(0f, 2f, 2f);
    public float finalJumpDuration = 1.5f;
    public AudioClip jumpClip;
    public AudioClip waterClip;
    public FlyingPenguin flyingPenguin;

    private int jumpCount = -1;
    private Animator animator;
    private ParticleSystem particleSystem;
    private AudioSource audioSource;

    // Start is called before the first frame update
    void Start() {
        audioSource = GetComponent<AudioSource>();            
        animator = GetComponent<Animator>();
        particleSystem = GetComponentInChildren<ParticleSystem>();
        // Integer range gives 2, 3 or 4; with 3, the start jump and two landings hop (3, 2, 1),
        // the third landing makes the final move, and later landings are ignored.
        jumpCount = Random.Range(2, 5);
        Jump(false);
    }

    private void Jump(bool withSound = true) {
        if (jumpCount > 0) {
            // Velocity is replaced rather than added, so each hop reaches the same height whatever
            // the landing speed.
            GetComponent<Rigidbody>().velocity = Vector3.up * jumpForce;
            animator.SetTrigger("Jump");
        }
        else if (jumpCount == 0) {
            iTween.MoveBy(gameObject, finalJumpOffset, finalJumpDuration);
            animator.SetTrigger("Jump");
        }
        else {
            return;
        }
        if (withSound && audioSource != null) {
            audioSource.clip = jumpClip;
            audioSource.pitch = 1f;
            audioSource.Play();
        }
        jumpCount--;
    }

    private void OnCollisionEnter(Collision collision) {
        if (collision.gameObject.CompareTag("Ground")) {
            Jump();
        }
        else if (collision.gameObject.CompareTag("Poll")) {
            PlayerController.instance.roundEnded = true;
            GetComponentInChildren<Collider>().enabled = false;
            if(audioSource != null) {
                audioSource.clip = waterClip;
                audioSource.pitch = 1f;
                audioSource.Play();
            }
            if(particleSystem != null) {
                particleSystem.Play();
                // Detached so the particles stay where they are and are destroyed on their own
                // after their duration.
                particleSystem.transform.parent = null;
                Destroy(particleSystem.gameObject, particleSystem.main.duration);
            }
            // The failure is reported after the splash finishes, or at once when there is no
            // particle system.
            Invoke("GameOver", particleSystem != null ? particleSystem.main.duration : 0f);
        }
    }

    private void GameOver() {
        PlayerController.instance.Fail();
        GameController.instance.GameOver(false);
    }
}
