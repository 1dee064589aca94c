/*
 * Gives bots random names and makes a text label that floats above a transform.
 */
using UnityEngine;
using UnityEngine.UI;

public static class NameUtils
{
    private static readonly string[] firstNames = {"快乐", "勇敢", "飞翔", "调皮", "闪电", "彩虹", "无敌", "迷糊"};
    private static readonly string[] lastNames = {"气球", "小熊", "兔子", "船长", "骑士", "猫咪", "企鹅", "狐狸"};

    /// <summary>A random name for a bot.</summary>
    public static string GenerateName()
    {
        // Random.Range with ints excludes its maximum, so every index from 0 to 7 can come up,
        // which gives 8 × 8 = 64 names.
        return firstNames[Random.Range(0, firstNames.Length)] + lastNames[Random.Range(0, lastNames.Length)];
    }

    /// <summary>A text of that colour, height above parent, that follows it.</summary>
    public static GameObject CreateHudText(string text, float height, Transform parent, Color color)
    {
        var hud = new GameObject("NameHud");
        hud.transform.SetParent(parent);
        // The label is placed in world space at the given height above the parent and then moves
        // with it as a child.
        hud.transform.position = parent.position + Vector3.up * height;
        var label = hud.AddComponent<Text>();
        label.text = text;
        label.color = color;
        return hud;
    }
}
