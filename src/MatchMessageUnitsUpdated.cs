/*
 * Catches up on match state. It first spawns every listed unit, skipping ones already present,
 * then replays each saved message in order through the normal receive handler.
 */
using System.Collections;
using System.Collections.Generic;
using MessagePack;
using Nakama;
using UnityEngine;

[MessagePackObject]
public class MatchMessageUnitsUpdated : MatchMessage
{
    
    [Key(2)]
    public IList<MatchMessageUnitSpawned> spawnList;

    [Key(3)] public IList<MatchMessagePack> saveList;
    
    public override void OnInvoke(IUserPresence userPresence)
    {
        // Spawning comes first so that replayed messages can find their units.
        foreach (var spawnMessage in spawnList)
        {
            spawnMessage.OnInvoke(null);
        }

        foreach (var item in saveList)
        {
            
            Singleton<MatchCommunicationManager>.Instance.ReceiveMatchStateHandle((MatchMessageType)item.opCode, item.message, null);
        }
    }
}
