/*
 * Subclasses configure themselves once, from Awake, when their object is created.
 */
using UnityEngine;

public abstract class ConfigBehaviour : MonoBehaviour
{
    public abstract void Configure();

    private void Awake()
    {
        Configure();
    }
}
