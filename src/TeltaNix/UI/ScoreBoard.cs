/*
 * Writes a score into its Text with scoreFormat; with the default "{0:0}", a score of 12.7 shows
 * as 13.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TeltaNix.UI
{
    [RequireComponent(typeof(Text))]
    public class ScoreBoard : MonoBehaviour
    {
        public string scoreFormat = "{0:0}";

        public void UpdateScore(float score)
        {
            GetComponent<Text>().text = string.Format(scoreFormat, score);
        }
    }
}
