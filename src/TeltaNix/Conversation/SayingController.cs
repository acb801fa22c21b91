/*
 * Shows a line of dialogue by activating its object, then setting the portrait sprite and the
 * text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeltaNix.Conversation
{
    public class SayingController : MonoBehaviour
    {
        public Image portrait;

        public Text contentText;

        public void ShowSaying(Sprite sprite, string content)
        {
            gameObject.SetActive(true);
            portrait.sprite = sprite;
            contentText.text = content;
        }
    }
}
