using UnityEngine;
using System.Collections.Generic;

public static class TransformExtensions
{
    /// <summary>
    /// Destroys all children. They are detached first, so the transform is empty at once and a
    /// table refilled in the same frame does not count them (Destroy itself waits for the frame end).
    /// </summary>
    public static void Clear(this Transform t)
    {
        List<Transform> children = new List<Transform>();
        foreach (Transform child in t)
            children.Add(child);
        foreach (Transform child in children)
        {
            child.parent = null;
            Object.Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Sets the local y, keeping the local x and z.
    /// </summary>
    public static void ChangeLocalPosY(this Transform t, float y)
    {
        t.localPosition = t.localPosition.changeY(y);
    }
}
