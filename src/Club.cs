/*
 * Swings a club at nearby penguins. Hit searches a sphere around hitPoint for a Penguin-tagged
 * collider with a Penguin component and swaps it for a launched flying penguin. The launch angle
 * sets a score, which scales the speed and picks the sound, vibration, slow motion and particle
 * burst; without such a penguin, the miss clip plays.
 */
using UnityEngine;

public class Club : MonoBehaviour {
	public float adjustValue;
	public Transform hitPoint;
	public float radius;
	public AudioClip missClip;
	public AudioClip hitClip;
	public AudioClip heavyHitClip;
	public AudioClip chargeClip;
	public ParticleSystem goodParticle;
	public ParticleSystem greatParticle;
	public ParticleSystem perfectParticle;
	public ParticleSystem chargeParticle;
	public Vector3 particalSpawnOffset = new Vector3 (0, 1, -3);
	public ParticleSystem hitParticle;
	public bool debug;
	
	AudioSource audioSource;

	void Start()
	{
		audioSource = GetComponent<AudioSource> ();
	}
	
	public void BeginCharge()
	{
		if (chargeParticle != null)
			chargeParticle.Play ();
		if (audioSource != null) {
			audioSource.clip = chargeClip;
			audioSource.pitch = 1;
			audioSource.Play ();
		}
	}

	public void StopCharge()
	{
		if (chargeParticle != null)
			chargeParticle.Stop ();
		if (audioSource != null)
			audioSource.Stop ();
	}

	public void Hit(float force, float chargeValue)
	{
		Collider[] colliders = Physics.OverlapSphere (hitPoint.position, radius);
		foreach (var collider in colliders) {
			if (collider.gameObject.CompareTag ("Penguin")) {
				Vector3 vec = collider.transform.position - hitPoint.position;
				Vector3 v_xy = new Vector3(vec.x,vec.y,0);
				// Launch strength grows with charge and tuning; for example, force 10, chargeValue
				// 0.5 and adjustValue 0 give 15.
				float f = force * (1 + chargeValue) * (1 + adjustValue);
				// This is the sine of the hit direction's angle in the XY plane, so it runs from
				// -1 to 1 and ignores z.
				float y = Mathf.Sin(Mathf.Atan2(vec.y, vec.x));

				// The score is 0.5 below horizontal, climbs to 1 at y = 0.5 and falls to 0
				// straight up; for example, y = 0.25 gives 0.75.
				float scoreF = 0;
			    if (y < 0)
					scoreF = 0.5f;
				else if (y >= 0 && y < 0.5f)
					scoreF = Mathf.Lerp(0.5f, 1f, y / 0.5f);
				else if (y >= 0.5f)
					scoreF = Mathf.Lerp(1, 0, (y-0.5f)/0.5f);

				if (hitParticle != null)
				{                     
					// Unparenting keeps the burst in place when the club moves.
					hitParticle.transform.parent = null;
					hitParticle.transform.position = hitPoint.position + vec * 3 / 4 - Vector3.forward;
					hitParticle.Play ();
				}

				Penguin p = collider.GetComponent<Penguin>();
				if (p != null) {
					PlayerController.instance.roundEnded = true;
					Vector3 pos = collider.transform.position;
					Destroy (collider.gameObject);
					FlyingPenguin fp = Instantiate (p.flyingPenguin);
					if (fp != null) {
						fp.transform.position = pos;
						fp.transform.up = v_xy;
						fp.GetComponent<Rigidbody> ().velocity = v_xy.normalized * f * scoreF;
						fp.SetRotateScale (scoreF * 5);
					}

					CameraRig.instance.SetTarget (fp.transform);
					ParticleSystem par;
					// With the score curve above, a score of at least 0.8 means y lies between 0.3
					// and 0.6.
					if (scoreF >= 0.8f) {
						Handheld.Vibrate ();
						SlowMotion.instance.Run (0, 3f * scoreF);
						if (audioSource != null) {
							audioSource.clip = heavyHitClip;
							audioSource.pitch = 1;
							audioSource.Play ();
						}
						par = perfectParticle;
					}
					else
					{
						if (audioSource != null) {
							audioSource.clip = hitClip;
							audioSource.pitch = 1;
							audioSource.Play ();
						}
						if (scoreF >= 0.5f && vec.y >= 0) {
							Handheld.Vibrate ();
							SlowMotion.instance.Run (1, 2f * scoreF);
							par = greatParticle;
						} else
							par = goodParticle;
					}

					// The z part is dropped and the result is halved, giving an offset within 0.5
					// of the spawn point.
					Vector2 pos_rand = Random.insideUnitSphere;
					ParticleSystem ps = Instantiate (par, CameraRig.instance.particleSpawnPoint);
					ps.transform.localPosition = new Vector3(pos_rand.x,pos_rand.y,0)/2;
					return;
				}
			}
		}

		// Reached only when no penguin was launched.
		if (audioSource != null) {
			audioSource.clip = missClip;
			audioSource.pitch = 1;
			audioSource.Play ();
		}
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere (hitPoint.position, radius);
	}
}
