/*
 * Describes a shop item by id, category, prefab path and icon, and a play scene by name and player
 * limit.
 */
using System;
using UnityEngine;

public class ProductData : ScriptableObject
{
    public string id;
    public ProductCategory category;
    public string prefabPath;
    public Sprite icon;
}

public enum ProductCategory
{
    Character,
    Weapon,
    Balloon
}

[Serializable]
public class PlaySceneData
{
    public string sceneName;
    public int playerLimit;
}
