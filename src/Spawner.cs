/*
 * Instantiates objects under its own transform: Spawn places one sphere prefab at its origin, and
 * RunTest launches a test prefab and points CameraRig at it.
 */
using TeltaNix.Utils;
using UnityEngine;
using UnityEngine.Profiling;

public class Spawner : MonoBehaviour
{
    public bool testMode;
    public GameObject testPrefab;
    public GameObject sphere;
    private float timer = 0;


    public float interval = 5f;

    // Start is called before the first frame update
    void Start()
    {
        timer = 99;
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void RunTest() {
        // Integer ranges give x 20 to 49 and y 5 to 24 with z 0, a launch up and along +x; for
        // example (30, 10, 0) has a speed of about 31.6, and the object's up axis points along it.
        var direction = new Vector3(Random.Range(20, 50), Random.Range(5, 25), 0);
        var instance = GameObject.Instantiate(testPrefab, transform);
        instance.transform.localPosition = Vector3.zero;
        instance.transform.up = direction;
        instance.GetComponent<Rigidbody>().velocity = direction;
        CameraRig.instance.SetTarget(instance.transform);
    }

    public void Spawn() {
        var instance = GameObject.Instantiate(sphere, transform);
        if(instance != null) {
            instance.transform.localPosition = Vector3.zero;        
        }
    }
}
