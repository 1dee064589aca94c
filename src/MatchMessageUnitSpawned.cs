/*
 * Spawns a networked unit. It loads prefabPath from Resources, instantiates it at pos, and stores
 * this message and the ids on its Unit. It then sends OnSpawn with args to any receiver.
 */
using System;
using MessagePack;
using Nakama;
using UnityEngine;

[MessagePackObject]
public class MatchMessageUnitSpawned : MatchMessage
{
    [Key(2)]
    public string ownerId;

    [Key(3)]
    public string prefabPath;

    [Key(4)] public Vector3 pos;

    [Key(5)] public object[] args = null;

    public override void OnInvoke(IUserPresence userPresence)
    {
        Debug.Log("MatchMessageUnitSpawned.OnInvoke:"+ownerId+","+unitId);
        // MatchMessageUnitsUpdated passes a null presence; such spawns skip unit ids that already
        // exist, while spawns with a presence are not checked.
        if (userPresence == null && Singleton<UnitsManager>.Instance.ContainsUnits(unitId))
        {
            Debug.LogWarning("[UpdateSpawned]alreadly has units:" + unitId);
            return;

        }
        
        GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(prefabPath), pos, Quaternion.identity);
        Unit unit = go.GetOrAddComponent<Unit>();
        unit.matchMessageSpawned = this;
        unit.unitId = unitId;
        unit.ownerId = ownerId;
        unit.SendMessage("OnSpawn",args,SendMessageOptions.DontRequireReceiver);
    }
}
