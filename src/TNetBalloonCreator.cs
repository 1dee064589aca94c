/*
 * Spawns the local player once the channel is joined and, on the hosting client, keeps the channel
 * filled with bots. Every player is created through the CreateBalloonPlayer remote creation call,
 * which each client runs to build the character, weapon and balloons from resource paths. Bot
 * checks start only when a character and a weapon are both selected, and they run every 30 frames
 * while this client hosts.
 */
using Doozy.Engine;
using System;
using System.Collections;
using System.Collections.Generic;
using TNet;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Random = UnityEngine.Random;
[RequireComponent(typeof(TNObject))]
public class TNetBalloonCreator : TNBehaviour
{
    
    public int channelID;

    public string characterPrefabPath;
        public string weaponPrefabPath;
    public string balloonPrefabPath;


    IEnumerator Start()
    {
        // A channel id below 1 means none was set, so the channel joined most recently is used.
        if (channelID < 1) channelID = TNManager.lastChannelID;

        // Wait until we have joined a channel
        while (TNManager.isJoiningChannel || !TNManager.IsInChannel(channelID)) yield return null;

        var characterData=Singleton<GameDataManager>.Instance.GetCurrentProductData(ProductCategory.Character);
        var weaponData= Singleton<GameDataManager>.Instance.GetCurrentProductData(ProductCategory.Weapon);
        var balloonData= Singleton<GameDataManager>.Instance.GetCurrentProductData(ProductCategory.Balloon);
        if (characterData == null||weaponData==null)
        {
            Singleton<UIManager>.Instance.ShowTips("没有设置人物或装备");
            Debug.LogError("no character or no weapon");
            var name = !string.IsNullOrEmpty(Singleton<GameDataManager>.Instance.user.DisplayName) ? Singleton<GameDataManager>.Instance.user.DisplayName : Singleton<GameDataManager>.Instance.user.Username;

            // Without a full selection, the inspector paths are used for all three parts. The
            // arguments after the path are TNet's persistent flag, then name, display name, weapon
            // path, balloon path, balloon count, bot flag, score and kill.
            TNManager.Instantiate(channelID, "CreateBalloonPlayer", characterPrefabPath, false, Singleton<GameDataManager>.Instance.user.Username, name, weaponPrefabPath,balloonPrefabPath,3,false,0,0);

        }
        else
        {
            var name = !string.IsNullOrEmpty(Singleton<GameDataManager>.Instance.user.DisplayName) ? Singleton<GameDataManager>.Instance.user.DisplayName : Singleton<GameDataManager>.Instance.user.Username;

            // Only the balloon falls back to the inspector path when none is selected.
            TNManager.Instantiate(channelID, "CreateBalloonPlayer", characterData.prefabPath, false, Singleton<GameDataManager>.Instance.user.Username, name, weaponData.prefabPath,balloonData != null ? balloonData.prefabPath : balloonPrefabPath,3,false,0,0);

            gameObject.GetOrAddComponent<ObservableUpdateTrigger>().UpdateAsObservable().SampleFrame(30).Subscribe(x =>
            {
                if (TNManager.IsHosting(channelID)) checkBot();


            });
        }


    }
    private void checkBot()
    {
        GameObject[] objs = GameObject.FindGameObjectsWithTag("Player");
        var channel = TNManager.GetChannel(channelID);
        if (channel == null)
        {
            return;
        }
        // This is the shortfall against the channel's player limit. A limit of 6 with 2
        // Player-tagged objects spawns 4 bots in one pass, while an excess removes one bot per
        // check.
        int num = channel.playerLimit - objs.Length;

        if (num > 0)
        {
            for (int i = 0; i < num; i++)
            {
                var characterData= Singleton<ShopManager>.Instance.RandomProductByCategory(ProductCategory.Character);
                var weaponData= Singleton<ShopManager>.Instance.RandomProductByCategory(ProductCategory.Weapon);
                var balloonData= Singleton<ShopManager>.Instance.RandomProductByCategory(ProductCategory.Balloon);
                var path = characterData.prefabPath;
                var weaponPath = weaponData.prefabPath;
                var balloonPath = balloonData.prefabPath;
                var score = 0;
                // Random scores are given only while at most one player exists. The integer
                // Random.Range excludes its maximum, giving 10 to 99, and kills mirror the score.
                if(objs.Length<=1){
                    score = Random.Range(10, 100);
                }
                int kill = score;
                var name = NameUtils.GenerateName();

                TNManager.Instantiate(channelID, "CreateBalloonPlayer", path, true, name, name, weaponPath,balloonPath,3,true,score,kill);


            }
        }
        else if (num < 0)
        {
            foreach (var item in objs)
            {
                if (item.GetComponent<BotBalloonPlayer>() != null)
                {
                    TNet.UnityTools.DestroySelf(item);
                    break;
                }


            }

        }


    }


    [TNet.RCC]
    static GameObject CreateBalloonPlayer(GameObject prefab, string name, string displayName, string weaponPath, string balloonPath, int balloonCount, bool isBot,int score,int kill)
    {
        var position = GameUtil.getSpawnPoint();
        if(position==Vector3.zero)
        {
            Debug.LogError("SpawnPoint is Zero");
        }
        var go = TNet.UnityTools.Instantiate(prefab);
        // findPlayer and checkBot find players by this tag.
        go.tag = "Player";

        go.transform.position = position;
        TNetBalloonPlayer player = null;
        if (!isBot)
        {
            // AddComponent runs Awake at once, so mRb and tno are ready before the weapon and
            // balloons are attached below.
            player = go.AddComponent<TNetBalloonPlayer>();
        }
        else
        {
            player = go.AddComponent<BotBalloonPlayer>();
        }
        var weaponObj = Instantiate(Resources.Load(weaponPath), position, Quaternion.Euler(new Vector3(0, 0, -60)), go.transform) as GameObject;
        var item = weaponObj.GetOrAddComponent<BalloonWeapon>();
        // The weapon is a child of the character tilted -60 degrees about z. Its link back to the
        // player lets hits update the owner's last toucher.
        item.player = player;
        player.SetWeapon(weaponObj.GetComponent<Rigidbody2D>());
        var itemAsset = Resources.Load(balloonPath);
        for (int i = 0; i < balloonCount; i++)
        {
            var balloon = Instantiate(itemAsset, position, Quaternion.identity, go.transform) as GameObject;
            player.AddBalloon(balloon.GetComponent<Rigidbody2D>());
        }

        player.name = name;
        player.displayName=displayName;

        // This is a direct call, not a remote one, so each client sizes the new player from its
        // spawn score.
        player.SetScore(score,kill);

        return go;
    }

}
