using System;
using UnityEngine;

public static class GameUtil
{
    /// <summary>A random object tagged "SpawnPoint", Vector3.zero when there is none.</summary>
    public static Vector3 getSpawnPoint()
    {
        GameObject[] points = GameObject.FindGameObjectsWithTag("SpawnPoint");
        if (points.Length == 0)
        {
            return Vector3.zero;
        }
        return points[UnityEngine.Random.Range(0, points.Length)].transform.position;
    }

    /// <summary>Mirrors x of the transform; its children keep their own facing.</summary>
    public static void FlipWithoutChildren(Transform transform)
    {
        Vector3 scale = transform.localScale;
        transform.localScale = new Vector3(-scale.x, scale.y, scale.z);
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            Vector3 childScale = child.localScale;
            child.localScale = new Vector3(-childScale.x, childScale.y, childScale.z);
        }
    }

    public static string NewGuid()
    {
        return Guid.NewGuid().ToString();
    }
}
