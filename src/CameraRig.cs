/*
 * Follows a target only along x and keeps its own y and z; the single rig copies the target's x
 * each frame, after movement. Awake records the starting position, which Reset returns to and
 * finalDistance measures from.
 */
using TeltaNix.Utils;
using UnityEngine;

/// <summary>
/// Follows its target's x; Reset brings it back to where it started.
/// </summary>
public class CameraRig : Singleton<CameraRig> {
    public Transform particleSpawnPoint;

    private Transform target;
    private Vector3 startPosition;

    /// <summary>
    /// Straight-line distance from the start; after following a target from x = 0 to x = 25 at
    /// unchanged y and z, it is 25.
    /// </summary>
    public float finalDistance {
        get { return (transform.position - startPosition).magnitude; }
    }

    protected override void Awake() {
        base.Awake();
        startPosition = transform.position;
    }

    /// <summary>
    /// Runs after Update has moved the target, so the rig uses the target's position from the
    /// current frame.
    /// </summary>
    private void LateUpdate() {
        if (target != null) {
            transform.position = new Vector3(target.position.x, transform.position.y, transform.position.z);
        }
    }

    public void SetTarget(Transform target) {
        this.target = target;
    }

    public void Reset() {
        target = null;
        transform.position = startPosition;
    }
}
