using TNet;
using UnityEngine;

public class KillZone : MonoBehaviour
{
	private void OnTriggerEnter2D(Collider2D other)
	{
		TNetFxxker component = other.gameObject.GetComponent<TNetFxxker>();
		if (component != null)
		{
			// Target.All also runs BeKilled locally; the kill is credited to lastTouchUid.
			component.tno.Send("BeKilled", Target.All, component.lastTouchUid);
		}
	}
}
