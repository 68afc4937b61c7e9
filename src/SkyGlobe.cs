/*
 * Keeps one globe active at a time. Activating a globe kills the previous globe's follower and
 * hides that globe, then sets up a Follower on the sky camera that ignores X and Z rotation. On
 * each follow callback, the globe's yaw becomes a small offset passed to the ParallaxPart of each
 * direct child.
 */
using System.Linq;

using UnityEngine;

public class SkyGlobe : MonoBehaviour
{
    static SkyGlobe activeGlobe;
    public Transform skyCameraTr;

    System.Collections.Generic.List<ParallaxPart> parallaxParts;

    public void Activate()
    {
        if (activeGlobe != null)
        {
            activeGlobe.follower.Kill();
            activeGlobe.gameObject.SetActive(false);
        }

        if (parallaxParts == null)
        {
            parallaxParts = transform.Cast<Transform>().Select(tr => tr.GetComponent<ParallaxPart>()).ToList();
        }

        follower = gameObject.GetComponent<Follower>();
        if (follower == null) follower = gameObject.AddComponent<Follower>();
        follower.SetTarget(skyCameraTr, Follower.Ignore.Rotation_X | Follower.Ignore.Rotation_Z);
        follower.SetOrder(1);
        follower.SetCallback(OnFollow);
        activeGlobe = this;
        activeGlobe.gameObject.SetActive(true);
    }

    Follower follower;
    void OnFollow()
    {
        var newX = -transform.localEulerAngles.y;
        // Example: yaw 270 gives -270, which wraps to 90 and becomes 0.9 after scaling.
        newX = (newX > 180f) ? newX - 360f : ((newX < -180f) ? newX + 360f : newX);
        newX *= 0.01f;
        parallaxParts.ForEach(s => s.MoveToX(newX));
    }
}
