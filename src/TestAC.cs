/*
 * Fires animator triggers by hand: "Prepare" at start, the trigger named in the input field, and
 * "Charge" or "Attack"; the empty methods share names with PlayerController's ChargeBegin,
 * AttackBegin, Hit and AttackComplete.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestAC : MonoBehaviour
{
    public Animator animator;
    public InputField name;

    // Start is called before the first frame update
    void Start()
    {
        animator.SetTrigger("Prepare");
    }

    public void Trigger()
    {
        animator.SetTrigger(name.text);
    }

    public void Charge() {
        animator.SetTrigger("Charge");

    }

    public void Attack() {
        animator.SetTrigger("Attack");
    }

    public void ChargeBegin() { }

    public void AttackBegin() { }

    public void Hit() { }

    public void AttackComplete() { }
}
