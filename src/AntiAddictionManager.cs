/*
 * Enforces real-name verification and play-time limits for minors. CheckAntiAddiction reads a
 * saved state from PlayerPrefs (0 unverified, 1 minor, 2 adult). An unverified player with no
 * saved temporary uid sees the verification popup, and one with a saved uid has the status queried
 * again. Authentication and Query send signed GET requests and, on success, work out the age from
 * the birth date inside the ID number and save the result. Separately, CheckYoungDate fetches
 * today's holiday info once to set isYoungPlayDay. After that, Update re-checks every
 * checkyYoungTime seconds and shows a quit-only dialog to a minor outside an allowed day or hour.
 */
using Doozy.Engine.UI;
using UnityEngine;
using System.Collections;
using System;
using System.Security.Cryptography;
using UnityEngine.Networking;
using System.Text;
using UniRx;
using UniRx.Triggers;

public class AntiAddictionManager : Singleton<AntiAddictionManager>
{
    /// <summary>
    /// bizId and bizType go into every request's query string, while key is only hashed into the
    /// sign and is not sent itself.
    /// </summary>
    public string bizId = "YOUR_BIZ_ID";
    public string bizType = "3";
    public string key = "YOUR_SECRET_KEY"; //密钥
    /// <summary>
    /// Base address; "/auth?" and "/query?" are appended to it.
    /// </summary>
    public string fcmUrl = "https://fcm.kingcheergame.cn/fcm/open/v1";
    /// <summary>
    /// Fetched with a plain GET, and the reply is parsed as DateInfoData.
    /// </summary>
    public string holidayUrl = "https://timor.tech/api/holiday/info/";
    /// <summary>
    /// Set by a saved state of 1 or by a successful verification of a minor; Update enforces limits
    /// only while it is true.
    /// </summary>
    public bool isYoung;

    public float checkyYoungTime = 6; //检查年轻人时间6秒一次
    /// <summary>
    /// Countdown that Update lowers each frame; once below zero it is reset to checkyYoungTime and
    /// a check runs.
    /// </summary>
    public float checkyYoungTimeLeft;
    /// <summary>
    /// Starts true so Update enforces nothing until the holiday request has finished;
    /// CheckYoungDate clears it whether or not the request succeeded.
    /// </summary>
    public bool isCheckingYoungDate = true;

    /// <summary>
    /// Only ever set to true, and only by a successful holiday reply, so if the request fails a
    /// minor is blocked whatever the hour.
    /// </summary>
    public bool isYoungPlayDay;
    /// <summary>
    /// Holds the temporary uid saved after a 30407 reply; it is reset to "" once verification
    /// succeeds.
    /// </summary>
    public static string cpUidPrefName = "cpUid";
    public static string idCardPrefName = "idCard";
    public static string autiAddictionStatePrefName = "autiAddictionState";

    //state0 未认证  1 未成年 2 成年
    public void CheckAntiAddiction()
    {
        int state = getAntiAddictionState();
        if (state == 0)
        {
            string cpid = PlayerPrefs.GetString(cpUidPrefName);
            Debug.Log("!!!!!!!!cpUid" + cpid);
            if (string.IsNullOrEmpty(cpid))
            {
                ShowUIAntiAddictionTips(); //未认证则展示认证界面
            }
            else
            {
                // A saved uid means an earlier request got the 30407 reply, so the status is
                // queried again instead of asking for details.
                StartQuery();
            }
        }
        else if (state == 1)
        {
            isYoung = true;
        }

        // Runs for every state, adults included; Update only acts on the result when isYoung is
        // set.
        startCheckYoungDate();
    }

    private void Update()
    {
        if (isYoung && !isCheckingYoungDate) //核实年纪后且查询时间结束
        {
            checkyYoungTimeLeft -= Time.deltaTime;
            if (checkyYoungTimeLeft < 0)
            {
                checkyYoungTimeLeft = checkyYoungTime;

                // Blocks unless both the day and the hour allow play, e.g. at 19:30 on a holiday
                // isYoungPlayTime is false, so the dialog shows.
                if (!isYoungPlayTime() || !isYoungPlayDay)
                {
                    var layer = UIManager.Instance.ShowConfirm($"未成年，仅在每周五、周末及节假日的晚上20:00-21:00可以进行游戏");
                    // All three are disabled so the dialog cannot be dismissed except through a
                    // button.
                    layer.HideOnClickAnywhere = false;
                    layer.HideOnBackButton = false;
                    layer.HideOnClickOverlay = false;
                    // Both callbacks quit, and the second button is hidden, so the only choice is
                    // to leave the game.
                    layer.Data.SetButtonsCallbacks(new UnityEngine.Events.UnityAction[]
                    {
                        () => { Application.Quit(); },
                        () => { Application.Quit(); }
                    });
                    layer.Data.Buttons[1].gameObject.SetActive(false);
                    Debug.Log("未成年人禁止时间");
                }
            }
        }
    }

    public bool isYoungPlayTime()
    {
        // Hour 20 covers 20:00:00 through 20:59:59 local time, a one-hour window.
        return System.DateTime.Now.Hour == 20;
    }

    public void startCheckYoungDate()
    {
        isCheckingYoungDate = true;

        StartCoroutine(CheckYoungDate());
    }

    public IEnumerator CheckYoungDate()
    {
        using UnityWebRequest www = UnityWebRequest.Get(holidayUrl);
        yield return www.SendWebRequest();
        // On failure isYoungPlayDay keeps its value, which is false unless an earlier call set it.
        if (www.isNetworkError || www.isHttpError)
        {
            UIManager.Instance.ShowTips("防沉迷系统连接错误");
            Debug.LogError(www.error);
        }
        else
        {
            if (www.responseCode == 200)
            {
                var jsonStr = www.downloadHandler.text;
                Debug.Log(jsonStr);
                DateInfoData dateData = JsonUtility.FromJson<DateInfoData>(jsonStr);
                {
                    //在假期内,或者周六日
                    if (dateData.holiday.holiday || (dateData.type.week>=5&& dateData.type.week<=7))
                    {
                        isYoungPlayDay = true;
                    }
                }
            }
        }

        isCheckingYoungDate = false;
    }


    public System.DateTime GetDateTimeByTimeStamp(long unixTimeStamp)
    {
        // Adds the milliseconds to the Unix epoch shifted to local time, e.g. 1000 gives one
        // second after that local epoch.
        System.DateTime dt = System.TimeZone.CurrentTimeZone.ToLocalTime(
            new System.DateTime(1970, 1, 1));
        dt = dt.AddMilliseconds(unixTimeStamp);
        return dt;
    }

    public int getAntiAddictionState()
    {
        // Returns 0, unverified, when the key has never been written.
        return PlayerPrefs.GetInt(autiAddictionStatePrefName, 0);
    }

    public void setAntiAddictionState(int state)
    {
        PlayerPrefs.SetInt(autiAddictionStatePrefName, state);
    }

    public void ShowUIAntiAddictionTips()
    {
        // The first button opens the details form and hides this popup; the second quits.
        var layer = UIManager.Instance.ShowPopup("AntiAddictionTips");
        layer.Data.SetButtonsCallbacks(new UnityEngine.Events.UnityAction[]
        {
            () =>
            {
                UIManager.Instance.ShowPopup("AntiAddictionAuth");
                layer.Hide(false);
            },
            () => { Application.Quit(); }
        });
    }

    public void StartAuthentication(string cpUid, string name, string idCard)
    {
        StartCoroutine(Authentication(cpUid, name, idCard));
    }

    /// <summary>
    /// 开始查询  一般为 重做实名认证
    /// </summary>
    public void StartQuery()
    {
        // Query hides this loading indicator as soon as its response arrives, whatever the
        // outcome.
        UIManager.Instance.ShowLoading("实名认证中...");
        var cpUid = PlayerPrefs.GetString(cpUidPrefName);
        StartCoroutine(Query(cpUid));
    }

    /// <summary>
    /// 实名认证请求
    /// </summary>
    /// <param name="cpUid"></param>
    /// <param name="name"></param>
    /// <param name="idCard"></param>
    /// <returns></returns>
    IEnumerator Authentication(string cpUid, string name, string idCard)
    {
        // Dashes are stripped, e.g. "ab-cd-ef" becomes "abcdef", and this stripped form is also
        // what the 30407 branch saves.
        cpUid = removeChar(cpUid, '-');
        System.DateTime startTime = DateTime.Now;
        startTime = startTime.ToUniversalTime();
        //获取当前时间戳
        long timestamp = (startTime.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond; //毫秒
        Debug.Log(timestamp);
        Debug.Log(GameUtil.NewGuid());
        // The sign is the lowercase hex MD5 of bizId, the timestamp digits and key joined with no
        // separator.
        string hash = GetMD5Hash(bizId + timestamp + key);

        // Only the name is URL-escaped; idCard goes into the query as it is.
        name = UnityWebRequest.EscapeURL(name);

        var query = String.Format("cpUid={0}&bizId={1}&bizType={2}&timestamp={3}&name={4}&idCard={5}&sign={6}",
            cpUid, bizId, bizType, timestamp, name, idCard, hash);


        using UnityWebRequest www = UnityWebRequest.Get(fcmUrl + "/auth?" + query);
        yield return www.SendWebRequest();
        if (www.isNetworkError || www.isHttpError)
        {
            // A network or HTTP error changes no saved state, so the player stays unverified.
            UIManager.Instance.ShowTips("网络连接错误");
        }
        else
        {
            if (www.responseCode == 200)
            {
                var jsonStr = www.downloadHandler.text;
                ResponseData data = JsonUtility.FromJson<ResponseData>(jsonStr);
                Debug.Log(jsonStr);
                if (data.head.responseCode.Equals("00000")) //认证成功
                {
                    Debug.Log("success!!!!");
                    // Characters at index 6 to 13 of the ID number are read as yyyyMMdd. A shorter
                    // ID or an invalid date makes Substring or ParseExact throw.
                    DateTime birthday = DateTime.ParseExact(idCard.Substring(6, 8), "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                    startTime = DateTime.Now;

                    // A minor is anyone born after the date 18 years before now: a birthday
                    // exactly 18 years ago is not later, so it counts as adult.
                    if (startTime.AddYears(-18) < birthday)
                    {
                        isYoung = true;
                        PlayerPrefs.SetInt(autiAddictionStatePrefName, 1);
                        UIManager.Instance.ShowTips("验证成功，未成年人");
                    }
                    else
                    {
                        PlayerPrefs.SetInt(autiAddictionStatePrefName, 2);
                        UIManager.Instance.ShowTips("验证成功");
                    }

                    //关闭弹窗
                    UIManager.Instance.HidePopup("AntiAddictionTips");
                    UIManager.Instance.HidePopup("AntiAddictionAuth");
                    UIManager.Instance.ShowTips("验证成功");
                    // Clearing the uid stops the next CheckAntiAddiction from querying again; the
                    // saved state is now 1 or 2.
                    PlayerPrefs.SetString(cpUidPrefName, "");
                }
                else if (data.head.responseCode.Equals("30407")) //已有临时id
                {
                    //做认证 存临时id
                    PlayerPrefs.SetString(cpUidPrefName, cpUid);
                    PlayerPrefs.SetString(idCardPrefName, idCard);
                    UIManager.Instance.HidePopup("AntiAddictionTips");
                    UIManager.Instance.HidePopup("AntiAddictionAuth");
                    UIManager.Instance.ShowTips("此次验证成功");
                }
                else
                {
                    // Any other code is only logged, and nothing is saved.
                    Debug.Log(data.head.responseMsg);
                    UIManager.Instance.ShowTips("验证失败");
                }
            }
        }
    }


    /// <summary>
    /// 实名认证查询
    /// </summary>
    /// <param name="cpUid"></param>
    /// <returns></returns>
    IEnumerator Query(string cpUid)
    {
        // Same signing as Authentication, but the query carries no name or ID number.
        cpUid = removeChar(cpUid, '-');
        System.DateTime startTime = DateTime.Now;
        startTime = startTime.ToUniversalTime();
        //获取当前时间戳
        long timestamp = (startTime.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond; //毫秒
        Debug.Log(timestamp);
        Debug.Log(GameUtil.NewGuid());
        string hash = GetMD5Hash(bizId + timestamp + key);

        var query = String.Format("cpUid={0}&bizId={1}&bizType={2}&timestamp={3}&sign={4}",
            cpUid, bizId, bizType, timestamp, hash);
        Debug.Log(query);

        using UnityWebRequest www = UnityWebRequest.Get(fcmUrl + "/query?" + query);
        yield return www.SendWebRequest();
        UIManager.Instance.HideLoading();
        if (www.isNetworkError || www.isHttpError)
        {
            UIManager.Instance.ShowTips("网络连接错误");
        }
        else
        {
            if (www.responseCode == 200)
            {
                var jsonStr = www.downloadHandler.text;
                ResponseData data = JsonUtility.FromJson<ResponseData>(jsonStr);
                Debug.Log(jsonStr);
                if (data.head.responseCode.Equals("00000")) //审核成功
                {
                    // The birth date comes from the ID number saved by Authentication's 30407
                    // branch.
                    DateTime birthday = DateTime.ParseExact(PlayerPrefs.GetString(idCardPrefName).Substring(6, 8),
                        "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture); //获取身份证年月日
                    startTime = DateTime.Now;

                    if (startTime.AddYears(-18) < birthday) //如果小于18岁则为年轻人
                    {
                        isYoung = true;
                        PlayerPrefs.SetInt(autiAddictionStatePrefName, 1);
                        UIManager.Instance.ShowTips("验证成功，未成年人");
                    }
                    else
                    {
                        PlayerPrefs.SetInt(autiAddictionStatePrefName, 2);
                        UIManager.Instance.ShowTips("验证成功");
                    }

                    UIManager.Instance.ShowTips("验证成功");
                    PlayerPrefs.SetString(cpUidPrefName, "");
                }
                else if (data.head.responseCode.Equals("30407")) //已有临时id
                {
                    UIManager.Instance.ShowTips("此次验证成功");
                    // Saves the uid again so the next start queries once more.
                    PlayerPrefs.SetString(cpUidPrefName, cpUid);
                }
                else
                {
                    Debug.Log(data.head.responseMsg);
                    UIManager.Instance.ShowTips("验证失败");
                }
            }
        }
    }

    public string removeChar(string str, char remove)
    {
        var ncs = new StringBuilder();
        // Builds a copy without the given character, e.g. ("a-b-c", '-') gives "abc".
        foreach (var c in str)
        {
            if (!c.Equals(remove))
            {
                ncs.Append(c);
            }
        }

        return ncs.ToString();
    }

    public static string GetMD5Hash(string input)
    {
        var cryp = MD5.Create();
        // The bytes hashed depend on Encoding.Default, which matters only for non-ASCII characters
        // in bizId or key.
        var src = Encoding.Default.GetBytes(input);
        var target = cryp.ComputeHash(src);
        StringBuilder sb = new StringBuilder();
        // MD5 gives 16 bytes, so the result is 32 lowercase hex characters.
        for (int i = 0; i < target.Length; i++)
        {
            //     转换成16进制并追加到sb中，"x2"是每次都是两位的意思
            sb.Append(target[i].ToString("x2"));
        }

        return sb.ToString();
    }
}

/// <summary>
/// JsonUtility maps JSON keys onto these public fields by name; BodyData has no fields, so any
/// reply body is ignored.
/// </summary>
[Serializable]
public class ResponseData
{
    public HeadData head;
    public BodyData body;
}

[Serializable]
public class HeadData
{
    public string responseCode;
    public string responseMsg;
}

[Serializable]
public class BodyData
{
}

/// <summary>
/// Shape of the holiday reply; only holiday.holiday and type.week are read.
/// </summary>
[System.Serializable]
public class DateInfoData
{
    public int code;
    public DateTypeData type;
    public DateHolidayData holiday;
}

[System.Serializable]
public class DateTypeData
{
    public int type;
    public string name;
    public int week;
}

[System.Serializable]
public class DateHolidayData
{
    public bool holiday;
    public string name;
    public string wage;
    public string date;
    public string rest;
}
