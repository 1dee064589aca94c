/*
 * Carries a user id and a ping value; receiving it does nothing.
 */
using MessagePack;
using Nakama;
using UnityEngine;

[MessagePackObject]
public class MatchMessagePing : MatchMessage
{
    [Key(2)]
    public string userId;

    [Key(3)]
    public int ping;

    public override void OnInvoke(IUserPresence userPresence)
    {
    }
}
