using UnityEngine;

public class MovingGroundManager : MonoBehaviour
{
    public Line[] lines;
    public float width;
    public int maxLine = 5;

    public void ReachLine(Line line) {
        // Passing the middle line moves the rearmost line five widths ahead, re-rolls its ground and
        // rotates the array, so lines stays ordered back to front.
        if(line.Equals(lines[2])) {
            lines[0].transform.position += new Vector3(1, 0, 0) * width * 5;
            lines[0].ReDecorate();
            var temp = lines[0];
            lines[0] = lines[1];
            lines[1] = lines[2];
            lines[2] = lines[3];
            lines[3] = lines[4];
            lines[4] = temp;
        }
    }

    public void Reset() {
        foreach(var line in GetComponentsInChildren<Line>()) {
            line.Reset();
            lines[line.id] = line;
        }
    }
}
