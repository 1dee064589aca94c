/*
 * Writes the network id of any other networked object the weapon hits onto its owner, for kill
 * credit. For the local human, it also saves a screenshot, at most once every five seconds.
 */
using UnityEngine;

public class BalloonWeapon : MonoBehaviour
{
    public TNetBalloonPlayer player;
    public float captureTime=0;
    private void OnCollisionEnter2D(Collision2D other)
    {
        if (player == null)
        {
            return;
        }
        TNet.TNObject tno = other.gameObject.GetComponentInParent<TNet.TNObject>();
        if (tno == null)
        {
            tno = other.gameObject.GetComponent<TNet.TNObject>();
        }
        if (tno != null)
        {
            if (tno.uid != player.tno.uid)
            {
                player.lastTouchUid = tno.uid;
                if (player.tno.isMine&&!player.isBot)
                {
                    // captureTime starts at 0, so a hit at 7.0 s captures, and the next capture
                    // needs a hit after 12.0 s.
                    if(Time.time-captureTime>5f){
                        captureTime=Time.time;
                        Singleton<ShareManager>.Instance.SaveGameMomentScreenshot(true);
                    }

                }
            }
        }
    }
}
