/*
 * Shows the model of one player: UpdatePreview clears both mount points and instantiates the
 * player's preview and portal prefabs under them, and Update spins the preview root about its up
 * axis while autoRotate is set.
 */
using UnityEngine;
using TeltaNix.GameSave;

namespace TeltaNix.Character
{
    public class PlayerPreview : MonoBehaviour
    {
        public Transform previewRoot;

        public Transform portalRoot;

        /// <summary>
        /// Degrees per second for the spin.
        /// </summary>
        public float rotateSpeed = 30f;

        private bool autoRotate = true;

        void Start()
        {
            autoRotate = true;
            RemoveAllChildren(previewRoot);
            RemoveAllChildren(portalRoot);
        }

        void Update()
        {
            if(autoRotate)
            {
                // Scaling by deltaTime keeps the speed frame-rate independent: at 30 the root
                // turns 30 degrees each second.
                previewRoot.Rotate(Vector3.up * Time.deltaTime * rotateSpeed);
            }
        }

        public void LeavePreview()
        {
            RemoveAllChildren(previewRoot);
            RemoveAllChildren(portalRoot);
            StopRotate();
        }

        /// <summary>
        /// A null player leaves both mounts empty; each new model resumes rotation.
        /// </summary>
        public void UpdatePreview(Player player)
        {
            RemoveAllChildren(previewRoot);
            RemoveAllChildren(portalRoot);

            if(player == null)
            {
                return;
            }

            GameObject model = Instantiate(player.previewPrefab, previewRoot);
            if(model != null)
            {
                model.transform.localPosition = Vector3.zero;
                model.transform.localRotation = Quaternion.identity;
            }

            GameObject portal = Instantiate(player.portalPrefab, portalRoot);
            if(portal != null)
            {
                portal.transform.localPosition = Vector3.zero;
                portal.transform.localRotation = Quaternion.identity;
            }

            ResumeRotate();
        }     

        public void StopRotate()
        {
            autoRotate = false;
        }

        public void ResumeRotate()
        {
            autoRotate = true;
        }

        /// <summary>
        /// GetComponentsInChildren includes root itself, which is skipped so only its descendants
        /// are destroyed.
        /// </summary>
        void RemoveAllChildren(Transform root)
        {
			foreach(Transform c in root.GetComponentsInChildren<Transform>())
			{
				if(!c.Equals(root))
				{
		            Destroy(c.gameObject);
				}
			}
        }
    }
}
