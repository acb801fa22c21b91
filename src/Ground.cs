/*
 * Scatters random scenery over a disk under root. Decorate places decorationCount decoration
 * prefabs on the ground plane, and for each of cloudCount tries may place a cloud at a random
 * height, each piece with a random yaw. ReDecorate removes the earlier pieces and decorates again.
 */
using UnityEngine;

public class Ground : MonoBehaviour
{
    public Transform root;
    public float radius;

    public GameObject[] decorationPrefab;
    public int decorationCount;

    public GameObject[] cloudPrefab;
    public float minHeight;
    public float maxHeight;
    public int cloudCount;
    // Start is called before the first frame update
    void Start()
    {
        Decorate();
    }

    public void ReDecorate() {
        // GetComponentsInChildren also returns this object's own transform and root; both are
        // skipped so only placed pieces are destroyed.
        foreach(var child in GetComponentsInChildren<Transform>()) {
            if(child.Equals(root) || child.Equals(transform)) {
                continue;
            }
            Destroy(child.gameObject);
        }
        Decorate();
    }

    private void Decorate() {
        for (int i = 0; i < decorationCount; i++) {
            var selection = decorationPrefab[Random.Range(0, decorationPrefab.Length)];
            var instance = GameObject.Instantiate(selection, root);
            // insideUnitCircle scaled by radius gives a point within the disk, and its y becomes
            // local z so pieces lie flat on the XZ plane.
            var randomPosition = Random.insideUnitCircle * radius;
            instance.transform.localPosition = new Vector3(randomPosition.x, 0f, randomPosition.y);
            // The integer overload yields whole-degree yaws from 0 to 359.
            instance.transform.localRotation = Quaternion.Euler(new Vector3(0f, Random.Range(0, 360), 0f));
        }

        for(int i = 0; i < cloudCount; i++) {
            // Each cloud slot is skipped with even odds, so cloudCount is an upper bound; 10 tries
            // give about 5 clouds.
            if(Random.Range(0, 2) == 0) {
                continue;
            }
            var selection = cloudPrefab[Random.Range(0, cloudPrefab.Length)];
            var instance = GameObject.Instantiate(selection, root);
            var randomPosition = Random.insideUnitCircle * radius;
            var randomHeight = Random.Range(minHeight, maxHeight);
            instance.transform.localPosition = new Vector3(randomPosition.x, randomHeight, randomPosition.y);
            instance.transform.localRotation = Quaternion.Euler(new Vector3(0f, Random.Range(0, 360), 0f));
        }
    }
}
