/*
 * Puts the layer at a random x between xMin and xMax on enable, then shifts it from that origin by
 * newX times speedMod.
 */
using UnityEngine;

public class ParallaxPart : MonoBehaviour
{
    public float speedMod;
    public float xMin, xMax;
    float xOrigin;

    void OnEnable()
    {
        transform.localPosition = transform.localPosition.YZ(Random.Range(xMin, xMax));
        xOrigin = transform.localPosition.x;
    }

    public void MoveToX(float newX)
    {
        // Example: origin 2, newX -0.9 and speedMod 0.5 pass 1.55.
        transform.localPosition = transform.localPosition.YZ(xOrigin + newX * speedMod);
    }
}
