/*
 * Drives the Track found through Track.Instance. CreateNew reads Sky.PlanetSetup.Current, so
 * BuildTrack creates the sky first.
 */
using UnityEngine;

[ExecuteAlways]
public class TrackBuilder : MonoBehaviour
{
    [Range(0.001f, 0.999f)]
    public float finishLevel = 0.95f;
    public Track.CurveSetup curveSetup;
    public Track.TrackGeometry geometrySetup;
    public Track.PickablesSetup pickablesSetup;

    public void BuildTrack(bool useHardSettings)
    {
        Sky.Instance.Create();
        BuildTrackWithoutSky(useHardSettings);
    }

    public void BuildTrackWithoutSky(bool useHardSettings)
    {
        // Hard settings use this component's geometry and pickables; otherwise geometry is
        // randomized and the Track's randomPickables apply.
        if (useHardSettings)
            Track.Instance.CreateNew(curveSetup, geometrySetup, finishLevel, pickablesSetup);
        else
            Track.Instance.CreateNewRandom(curveSetup, finishLevel);
    }

    public void ClearTrack()
    {
        Track.Instance.ClearTransform();
    }
}
