/*
 * Marks one ground segment for MovingGroundManager: it reports when the main camera first passes
 * its x position, and it can return to its starting position and redecorate its grounds.
 */
using UnityEngine;

public class Line : MonoBehaviour {
    public int id;
    public Ground nearGround;
    private MovingGroundManager manager;

    private bool lastFrameStatus;
    private Vector3 initPosition;
    // Start is called before the first frame update
    void Start() {
        manager = GetComponentInParent<MovingGroundManager>();
        initPosition = transform.position;
    }

    // Update is called once per frame
    void LateUpdate() {
        var thisFrameStatus = Camera.main.transform.position.x > transform.position.x;
        // Only the false-to-true edge reports, so each crossing is reported once; after the line
        // moves ahead of the camera the status drops back to false and can fire again.
        if(!lastFrameStatus && thisFrameStatus) {
            manager.ReachLine(this);
        }
        lastFrameStatus = thisFrameStatus;
    }

    public void Reset() {
        transform.position = initPosition;
        foreach(var ground in GetComponentsInChildren<Ground>()) {
            ground.ReDecorate();
        }
    }

    public void ReDecorate() {
        if(nearGround != null) {
            nearGround.ReDecorate();
        }
    }
}
