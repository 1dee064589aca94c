using System;
using System.IO;
using UnityEngine;

public class ShareManager : Singleton<ShareManager>
{
    /// <summary>Saves a screenshot of this moment of the game under persistentDataPath.</summary>
    public void SaveGameMomentScreenshot(bool superSize)
    {
        var path = Path.Combine(Application.persistentDataPath, "moment_" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".png");
        ScreenCapture.CaptureScreenshot(path, superSize ? 2 : 1);
        Log("SaveGameMomentScreenshot:" + path);
    }
}
