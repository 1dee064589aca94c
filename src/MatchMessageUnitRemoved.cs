/*
 * Destroys the target unit's GameObject on receipt, or does nothing if the unit is already gone.
 */
using System;
using MessagePack;
using Nakama;
using UnityEngine;

[MessagePackObject]
public class MatchMessageUnitRemoved : MatchMessage
{
    public override void OnInvoke(IUserPresence userPresence)
    {
        if (unit) UnityEngine.Object.Destroy(unit.gameObject);
    }
}
