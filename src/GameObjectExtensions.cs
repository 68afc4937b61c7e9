/*
 * Keeps the objects made DontDestroyOnLoad through these helpers in a static list, so a later
 * object with a tracked name can be refused; the Destroy wrappers remove entries from it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class GameObjectExtensions
{
    private static List<GameObject> ddolObjects = new List<GameObject>();
    
    public static void DontDestroyOnLoad(this GameObject go, bool preventCopiesWithSameName = false)
    {
        // The o check skips tracked objects already destroyed; a live same-named one makes this
        // newcomer destroyed at once and left untracked.
        if (preventCopiesWithSameName && ddolObjects.Any(o => o && o != go && o.name.Equals(go.name)))
        {
            Object.DestroyImmediate(go);
            return;
        }

        Object.DontDestroyOnLoad(go);
        if (!ddolObjects.Contains(go))
        {
            ddolObjects.Add(go);
        }
    }
    
    public static void Destroy(this GameObject go)
    {
        ddolObjects.Remove(go);
        Object.Destroy(go);
    }
    
    public static void DestroyImmediate(this GameObject go)
    {
        ddolObjects.Remove(go);
        Object.DestroyImmediate(go);
    }
}
