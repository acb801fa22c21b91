/*
 * Waits 0.2 s after start, then loads build index 1 through DALDANOManager without a loading
 * screen or ads.
 */
using UnityEngine;
using TeltaNix.Audio;
using UnityEngine.SceneManagement;

namespace TeltaNix.Manager {
	public class Starter : MonoBehaviour {

		// Use this for initialization
		void Start () {
			Invoke("Load", 0.2f);
		}

		void Load () {
			DALDANOManager.instance.LoadSceneById(1);
		}
		
	}

}
