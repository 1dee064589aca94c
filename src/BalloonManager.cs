/*
 * Holds the local human player so that revive checks can ask whether it has revives left.
 */
using UnityEngine;

public class BalloonManager : Singleton<BalloonManager>
{
    public TNetBalloonPlayer myPlayer;
    void Awake()
    {
    }

    public bool canRevive()
    {
        return myPlayer != null && myPlayer.reviveCount > 0;
    }
}
