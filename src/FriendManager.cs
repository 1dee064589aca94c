/*
 * Wraps Nakama friend operations for the current session: finding a user through a server RPC and
 * adding, deleting or blocking users by id. Every call uses NakamaManager's client and session, so
 * a logged-in session must exist first. The single-id overloads wrap the id in a one-element array
 * and call the array versions. GetFriendIcon resolves an avatar value through the shop's product
 * list.
 */
using System;
using System.Threading.Tasks;
using Nakama;
using UnityEngine;

public class FriendManager : Singleton<FriendManager>
{
    private void Awake()
    {
        // Subscribes in Awake, so LoginManager.Instance must be reachable by the time this
        // component wakes.
        LoginManager.Instance.OnLogouted += OnLogouted;
    }

    public void OnLogouted()
    {
    }

    public async Task<FriendResultData> FindUserAsync(string username)
    {
        // The payload is the JSON {"username": ...}, and the RPC id is the game name followed by
        // ".search_user".
        string payload = JsonUtility.ToJson(new FindFriendData {username = username});
        IApiRpc friends = await NakamaManager.Instance.Client.RpcAsync(NakamaManager.Instance.Session,
            GameDataManager.Instance.gameName + ".search_user", payload);
        Log("FindUserAsync:" + friends.Payload);
        // The returned payload is parsed by key name into FriendResultData, whose users array
        // holds the matches.
        return JsonUtility.FromJson<FriendResultData>(friends.Payload);
    }

    public async Task AddFriendAsync(string userId)
    {
        var ids = new[] {userId};
        await AddFriendAsync(ids);
    }

    public async Task AddFriendAsync(string[] ids)
    {
        await NakamaManager.Instance.Client.AddFriendsAsync(NakamaManager.Instance.Session, ids);
    }

    public async Task DeleteFriendsAsync(string userId)
    {
        var ids = new[] {userId};
        await DeleteFriendsAsync(ids);
    }

    public async Task DeleteFriendsAsync(string[] ids)
    {
        await NakamaManager.Instance.Client.DeleteFriendsAsync(NakamaManager.Instance.Session, ids);
    }

    public async Task BlockFriendsAsync(string[] ids)
    {
        await NakamaManager.Instance.Client.BlockFriendsAsync(NakamaManager.Instance.Session, ids);
    }

    public Sprite GetFriendIcon(string avatar_url)
    {
        // The avatar value is used as a product id; the product's icon is returned, or null when
        // no product matches.
        var productData = ShopManager.Instance.GetProductById(avatar_url);
        if (productData)
        {
            return productData.icon;
        }

        return null;
    }
}

/// <summary>
/// Serialized by JsonUtility, so the field name becomes the JSON key the search RPC reads.
/// </summary>
[Serializable]
public class FindFriendData
{
    public string username;
}

[System.Serializable]
public class FriendResultData
{
    public FriendUserData[] users;
}

/// <summary>
/// Field names match the JSON keys of each user in the search reply.
/// </summary>
[System.Serializable]
public class FriendUserData
{
    public string id;
    public string username;
    public string display_name;
    public string avatar_url;
}
