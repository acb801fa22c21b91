/*
 * Plays one time-scale curve at a time. Run picks a curve and a duration, and each LateUpdate sets
 * Time.timeScale to that curve at elapsed over duration. Elapsed time is counted unscaled so
 * slowing time does not stretch the effect, and on finishing timeScale keeps its last value.
 */
using TeltaNix.Utils;
using UnityEngine;

public class SlowMotion : Singleton<SlowMotion> {
    private int runningIndex;
    private float duration;
    private bool running;
    public AnimationCurve[] curves;
    private float timer;
    // Update is called once per frame
    void LateUpdate()
    {
        if (!running) return;
        if(timer > duration) {
            running = false;
            return;
        }
        float progress = timer / duration;
        var v = curves[runningIndex].Evaluate(progress);
        Time.timeScale = v;
        timer += Time.unscaledDeltaTime;
    }

    public void Run(int index, float duration) {
        if(running) {
            Debug.LogError($"There is already a Slow Motion is running.");
            return;
        }
        runningIndex = index;
        this.duration = duration;
        timer = 0f;
        running = true;
    }
}
