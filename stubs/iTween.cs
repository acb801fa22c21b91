// Stand-in for the iTween asset (not the asset): MoveBy moves an object evenly over a time, frame by frame.
using System.Collections;
using UnityEngine;

public static class iTween
{
    public static void MoveBy(GameObject target, Vector3 amount, float time)
    {
        Engine.StartRoutine(null, target, Move(target, amount, time));
    }

    private static IEnumerator Move(GameObject target, Vector3 amount, float time)
    {
        float elapsed = 0f;
        while (elapsed < time)
        {
            float step = System.Math.Min(Time.deltaTime, time - elapsed);
            target.transform.position += amount * (step / time);
            elapsed += step;
            yield return null;
        }
    }
}
