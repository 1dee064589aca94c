/*
 * Gives each MonoBehaviour type a single instance that is found or created lazily, plus a log
 * helper that prefixes the runtime type name.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    /// <summary>The scene's T, else a new GameObject named after T holding one.</summary>
    public static T Instance
    {
        get
        {
            // Unity's == treats a destroyed instance as null, so a destroyed singleton is looked
            // up again or recreated on the next access.
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
                if (instance == null)
                {
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
            }
            return instance;
        }
    }

    public void Log(string message)
    {
        Debug.Log(GetType().Name + ":" + message);
    }
}
