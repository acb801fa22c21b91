using TeltaNix.Utils;
using UnityEngine;

public class TestMovingObject : MonoBehaviour
{
    public float speed;
    // Start is called before the first frame update
    void Start()
    {
        CameraRig.instance.SetTarget(transform);
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // Height bounces between 0 and 25 over time while x advances by speed per second.
        float Y = Mathf.PingPong(Time.time, 25);
        transform.position = new Vector3(transform.position.x + speed * Time.deltaTime, Y, 0);
    }
}
