/*
 * When a networked player enters this trigger, every client is told it was killed, and whoever
 * last touched it gets the credit.
 */
using UnityEngine;

public class BalloonKillZone : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        var player = other.gameObject.GetComponent<TNetBalloonPlayer>();
        if (player != null)
        {

            player.tno.Send("BeKilled", TNet.Target.All, player.lastTouchUid);

        }

    }

}
