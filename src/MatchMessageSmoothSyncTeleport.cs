/*
 * Teleports a unit's synced transform. On receipt it copies the unit's current SmoothSync state,
 * overrides position, rotation and owner timestamp, flags the state as a teleport and queues it.
 */
using MessagePack;
using Nakama;
using Smooth;
using UnityEngine;

[MessagePackObject]
public class MatchMessageSmoothSyncTeleport: MatchMessage
{
    [Key(2)] public Vector3 position;

    [Key(3)] public Vector3 rotation;

    [Key(4)] public Vector3 scale;

    [Key(5)] public float tempOwnerTime;

    public override void OnInvoke(IUserPresence userPresence)
    {
        if (unit)
        {

            Debug.Log("MatchMessageSmoothSyncTeleport");
            SmoothSyncNakama smoothSync = unit.GetComponent<SmoothSyncNakama>();
            StateNakama syncState = new StateNakama();
            syncState.copyFromSmoothSync(smoothSync);
            syncState.position = position;
            // The rotation travels as Euler angles and is turned back into a quaternion here.
            syncState.rotation = Quaternion.Euler(rotation);
            syncState.ownerTimestamp = tempOwnerTime;
            syncState.teleport = true;
            smoothSync.addTeleportState(syncState);
        }

    }
}
