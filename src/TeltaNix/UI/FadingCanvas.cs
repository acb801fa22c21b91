/*
 * Fades a canvas group's alpha toward 1 or 0 over a duration with a coroutine, starting from its
 * current alpha. FadeIn activates the object first, and FadeOut can deactivate it at the end. Each
 * new fade stops the running one, and a callback runs only when its own fade finishes.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TeltaNix.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class FadingCanvas : MonoBehaviour
    {
        public void FadeIn(float duration = 0.5f, Action callback = null)
        {
            gameObject.SetActive(true);
            // Stopping all coroutines ends any fade in progress, and that fade's callback then
            // never runs.
            StopAllCoroutines();
            StartCoroutine(Fade(1f, duration, false, callback));
        }

        public void FadeOut(float duration = 0.5f, Action callback = null, bool deactivate = false)
        {
            StopAllCoroutines();
            StartCoroutine(Fade(0f, duration, deactivate, callback));
        }

        IEnumerator Fade(float alpha, float duration, bool deactivate, Action callback)
        {
            CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
            float from = canvasGroup.alpha;
            // Linear in time: going from 0.2 to 1 over 0.5 s, the alpha is 0.6 after 0.25 s. A
            // duration of 0 skips the loop and sets the end value at once.
            for (float timer = 0f; timer < duration; timer += Time.deltaTime)
            {
                canvasGroup.alpha = Mathf.Lerp(from, alpha, timer / duration);
                yield return null;
            }

            canvasGroup.alpha = alpha;
            // Input is enabled only after a full fade in; a fade out leaves it off.
            canvasGroup.interactable = alpha == 1f;
            canvasGroup.blocksRaycasts = alpha == 1f;
            if (deactivate)
            {
                gameObject.SetActive(false);
            }

            if (callback != null)
            {
                callback();
            }
        }
    }
}
