using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class AnimationCurveExtensions
{
    /// <summary>
    /// Half-width of the central-difference step.
    /// </summary>
    private const float Delta = 0.000001f;
    public static float Differentiate(this AnimationCurve curve, float x)
    {
        // Needs at least one key; First and Last throw on an empty curve.
        return Differentiate(
            curve,
            x, 
            curve.keys.First().time,
            curve.keys.Last().time);
    }

    public static float Differentiate(this AnimationCurve curve, float x, float xMin, float xMax)
    {
        // Clamped to the range. At an end the difference is one-sided and dx halves: at x = xMin,
        // dx = 0.000001.
        float x1 = Mathf.Max(xMin, x - Delta);
        float x2 = Mathf.Min(xMax, x + Delta);
        float y1 = curve.Evaluate(x1);
        float y2 = curve.Evaluate(x2);

        float dx = x2 - x1;
        float dy = y2 - y1;

        return dy / dx;
    }


    static IEnumerable<float> GetPointSlopes(AnimationCurve curve, int resolution)
    {
        for(int i = 0; i < resolution; ++i)
        {
            // Samples t in [0, 1) only. With resolution 4 that is 0, 0.25, 0.5 and 0.75, and t = 1
            // is never sampled.
            float t = (float)i / resolution;
            yield return curve.Differentiate(t);
        }
    }

    public static AnimationCurve Derivative(this AnimationCurve curve, 
        bool normalize = false, int resolution = 100, float smoothing = 0.05f)
    {
        // First we convert our slopes to a Vector2 where x is time stamp, and y is slope value
        List<Vector2> derivativePoints = GetPointSlopes(curve, resolution)
            .ToArray()
            .Select((float s, int i) => 
                new Vector2((float)i / resolution, s))
            .ToList();
        
        // Then we simplify. Simply put, this removes any points which do
        //  not reduce the actual amount of curvature for our curve.
        List<Vector2> simplePoints = new List<Vector2>();
        if (smoothing > 0)
        {
            // Drops points that lie within smoothing of the simplified line.
            LineUtility.Simplify(derivativePoints, smoothing, simplePoints);
        }
        else
        {
            simplePoints = derivativePoints;
        }

        // We normalize the Y axis by its largest magnitude if neccesary; a flat one stays as it is
        float maxY = normalize ? simplePoints.Max(v => Mathf.Abs(v.y)) : 1f;
        if (maxY == 0f) maxY = 1f;

        // Finally, we convert our Vector2 list into actual key frames,
        //  and reapply tangents.
        AnimationCurve derivativeCurve = new AnimationCurve(
            simplePoints.Select(
                v => new Keyframe(v.x, v.y / maxY))
                .ToArray());
        for (var i = 0 ; i < derivativeCurve.keys.Length ; ++i)
        {
            // Weight 0 flattens each key's tangents to the average of its neighbours' slopes.
            derivativeCurve.SmoothTangents(i, 0f);
        }

        return derivativeCurve;
    }

    public static float Integrate(this AnimationCurve curve, float xStart = 0, float xEnd = 1, int sliceCount = 100)
    { 
        float dx = (xEnd - xStart) / sliceCount;
        // Trapezoidal rule: the end samples count half. For y = x on 0..1 with 100 slices, the
        // result is 0.5.
        float area = (curve.Evaluate(xStart) + curve.Evaluate(xEnd)) / 2f; 
        for (int i = 1; i < sliceCount; i++)
        {
            area += curve.Evaluate(xStart + i * dx);
        }

        return dx * area;
    }
}
