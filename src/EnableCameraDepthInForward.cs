using UnityEngine;

/// <summary>
/// Leaves any depth mode already set untouched; only a camera with none gets Depth.
/// </summary>
[RequireComponent(typeof(Camera))]
public class EnableCameraDepthInForward : MonoBehaviour {

    // Start is called before the first frame update
    void Start() {
        Set();
    }

    private void Set() {
        if (GetComponent<Camera>().depthTextureMode == DepthTextureMode.None) {
            GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
        }
    }
}
