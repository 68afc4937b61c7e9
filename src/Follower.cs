/*
 * Copies a target transform's position and Euler rotation onto this object, axis by axis unless
 * that axis is masked out. All followers share static state: an order table, a list sorted by that
 * order, and a per-follower request flag. Each LateUpdate with a target raises the flag, and the
 * request that completes the set moves every follower in ascending order and clears the flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Follower : MonoBehaviour
{
    [Flags]
    public enum Ignore
    {
        None = 0,
        Position_X = 1 << 0,
        Position_Y = 1 << 1,
        Position_Z = 1 << 2,
        Rotation_X = 1 << 3,
        Rotation_Y = 1 << 4,
        Rotation_Z = 1 << 5
    }

    private Transform target;
    private Ignore ignoreOptions;

    private Action OnFollowCallback;

    /// <summary>
    /// Orders per follower; orderedFollowers is rebuilt from it, sorted ascending, on every
    /// registration.
    /// </summary>
    private static Dictionary<Follower, int> followersWithOrder;
    private static List<Follower> orderedFollowers;

    /// <summary>
    /// True once a follower has requested in the current round; set back to false after it is
    /// moved.
    /// </summary>
    private static Dictionary<Follower, bool> requests;

    private static void RegisterOrder(Follower follower, int order)
    {
        if (followersWithOrder == null)
        {
            followersWithOrder = new Dictionary<Follower, int>();
            requests = new Dictionary<Follower, bool>();
        }

        if (!followersWithOrder.ContainsKey(follower)) followersWithOrder.Add(follower, order);
        else followersWithOrder[follower] = order;

        orderedFollowers = followersWithOrder.OrderBy(pair => pair.Value).Select(x => x.Key).ToList();
    }

    private static void RequestFollow(Follower follower)
    {
        // The first request ever creates both shared tables by registering this follower at order
        // 0.
        if (requests == null)
            RegisterOrder(follower, 0);

        if (!requests.ContainsKey(follower)) requests.Add(follower, true);
        else requests[follower] = true;

        // A follower never given an order joins at 0; e.g. orders 0, -1 and 2 run as -1, 0, 2.
        if (!orderedFollowers.Contains(follower))
            RegisterOrder(follower, 0);

        // Waits until every enabled follower with a target has requested this frame, then moves
        // them all in order, so a follower sees its target's final position for the frame.
        if (requests.All(r => r.Key == null || !r.Key.isActiveAndEnabled || r.Key.target == null || r.Value))
        {
            orderedFollowers.ForEach(x =>
            {
                x.Follow();
                requests[x] = false;
            });
        }
    }

    private bool HasFlag(Ignore flag)
    {
        // True only if every bit of flag is set, so a combined mask needs all its axes set.
        return (ignoreOptions & flag) == flag;
    }

    public void SetTarget(Transform target, Ignore ignoreOptions)
    {
        this.target = target;
        this.ignoreOptions = ignoreOptions;
    }

    public void SetOrder(int order)
    {
        RegisterOrder(this, order);
    }

    public void SetCallback(Action cb)
    {
        OnFollowCallback = cb;
    }

    /// <summary>
    /// With no target, LateUpdate stops requesting and the request check stops waiting on this
    /// follower.
    /// </summary>
    public void Kill()
    {
        SetTarget(null, Ignore.None);
    }

    private void LateUpdate()
    {
        if (target != null)
            RequestFollow(this);
    }

    private void Follow()
    {
        // A destroyed or disabled follower is passed by, as the request check passes it by.
        if (this != null && isActiveAndEnabled && target != null)
        {
            // An ignored axis keeps this object's current value, so it is left where it was.
            transform.position = new Vector3(
                HasFlag(Ignore.Position_X) ? transform.position.x : target.position.x,
                HasFlag(Ignore.Position_Y) ? transform.position.y : target.position.y,
                HasFlag(Ignore.Position_Z) ? transform.position.z : target.position.z);

            transform.eulerAngles = new Vector3(
                HasFlag(Ignore.Rotation_X) ? transform.eulerAngles.x : target.eulerAngles.x,
                HasFlag(Ignore.Rotation_Y) ? transform.eulerAngles.y : target.eulerAngles.y,
                HasFlag(Ignore.Rotation_Z) ? transform.eulerAngles.z : target.eulerAngles.z);

            OnFollowCallback?.Invoke();
        }
    }
}
