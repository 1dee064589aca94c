/*
 * When a collider carrying TNetBalloonPlayer enters this trigger, every peer gets that player's
 * BeKilled call.
 */
using TNet;
using UnityEngine;

public class KillZone : MonoBehaviour
{
	private void OnTriggerEnter2D(Collider2D other)
	{
		TNetBalloonPlayer component = other.gameObject.GetComponent<TNetBalloonPlayer>();
		if (component != null)
		{
			// Sends lastTouchUid along as the call's argument.
			component.tno.Send("BeKilled", Target.All, component.lastTouchUid);
		}
	}
}
