/*
 * Turns pointer presses into club swings. A press starts a charge when the round is live and the
 * attack cooldown has passed. Release, or holding for maxChargeTime, fires Attack. Charge strength
 * is chargeTimer over maxChargeTime clamped to 0..1, and Hit passes it with force to the Club.
 * GetReady opens a round, and Penguin closes it through roundEnded.
 */
using TeltaNix.Utils;
using UnityEngine;

public class PlayerController : Singleton<PlayerController>
{
    /// <summary>
    /// Other objects can only set this; Start sets it true, so charging stays blocked until
    /// GetReady.
    /// </summary>
    public bool roundEnded { private get; set; }
    public bool charging {
        get;
        private set;
    }
    /// <summary>
    /// Reads 0 when not charging, whereas chargeValue keeps the last ratio after release until Hit
    /// resets the timer.
    /// </summary>
    public float chargeProgess {
        get {
            if(charging) {
                return chargeValue;
            }
            return 0f;
        }
    }
    public float chargeValue {
        get {
            // With maxChargeTime 1, a release after 0.4 s gives 0.4, and any hold of 1 s or more
            // gives 1.
            return Mathf.Clamp01(chargeTimer / maxChargeTime);
        }
    }
    private bool canCharge {
        get {
            // With attackInterval 1.2, a press within 1.2 s of the last Attack starts no charge.
            return !roundEnded && (Time.time - lastAttackTime > attackInterval);
        }
    }

    private Animator animator;
    private Club club;
    private float chargeTimer;
    private float lastAttackTime;
    private bool attacking;
    private bool isPointerDown;

    public float force = 10f;
    public float maxChargeTime = 1f;
    public float attackInterval = 1.2f;

    // Start is called before the first frame update
    void Start()
    {
        club = GetComponentInChildren<Club>();
        animator = GetComponent<Animator>();
        roundEnded = true;
        charging = false;
        chargeTimer = 0f;
    }

    private void LateUpdate() {
        if (charging) {
            chargeTimer += Time.deltaTime;
            // A full charge fires automatically without waiting for release.
            if(chargeTimer >= maxChargeTime) {
                Attack();
            }
        }
    }

    public void GetReady() {
        roundEnded = false;
        if (animator != null) {
            animator.SetTrigger("Prepare");
        }
    }

    public void Fail() {
        if (animator != null) {
            animator.SetTrigger("Failed");
        }
    }

    public void OnPointerDown() {
        isPointerDown = true;
        if (canCharge) {
            Charge();
        }
    }

    public void OnPointerUp() {
        isPointerDown = false;
        animator.SetBool("IsPointerDown", false);
        if (charging) {
            Attack();
        }
    }

    public void Charge() {
        animator.SetBool("IsPointerDown", true);
        chargeTimer = 0f;
        charging = true;
    }

    public void ChargeBegin() { }

    public void ChargeEnd() {
        if(club != null) {
            club.BeginCharge();
        }
    }

    public void Attack() {
        // Prevents a second attack from the same charge when auto-fire and pointer release both
        // occur.
        if (!charging) return;
        charging = false;
        attacking = true;
        lastAttackTime = Time.time;
        if(club != null) {
            club.StopCharge();
        }
        if(animator != null) {
            animator.SetTrigger("Attack");
            animator.SetBool("IsChargeEnd", true);
        }
    }

    public void AttackBegin() { }

    public void Hit() {
        if (club != null) {
            club.Hit(force, chargeValue);
            // The timer is reset only when a club exists.
            chargeTimer = 0f;
        }
    }

    public void AttackComplete() {
        attacking = false;
        animator.SetTrigger("AttackEnd");
    }
}
