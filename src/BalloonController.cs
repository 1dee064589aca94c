/*
 * Ties a balloon to a player. SetPlayer points the balloon's distance joint at the player's body.
 * Each frame the rope line is redrawn from the knots point to the player, and the joint stays on
 * only while a player exists.
 */
using UnityEngine;

public class BalloonController : MonoBehaviour
{
    public Transform knots;
    public Rigidbody2D player;

    LineRenderer lineRenderer;
    DistanceJoint2D distanceJoint2D;
    private void Awake()
    {    
        lineRenderer = GetComponent<LineRenderer>();    
        distanceJoint2D = GetComponent<DistanceJoint2D>();
    }

    public void SetPlayer(Rigidbody2D player)
    {
        this.player = player;
        distanceJoint2D.connectedBody = this.player;
    }

    void Update()
    {
        if (player)
        {
            if (player && knots)
            {
                lineRenderer.enabled = true;
                if (lineRenderer)
                {
                    lineRenderer.SetPosition(0, knots.position);
                    Vector3 pos = player.transform.position;
                    lineRenderer.SetPosition(1, pos);

                }

            }
            else
            {
                lineRenderer.enabled = false;
            }
            distanceJoint2D.enabled = true;
        }
        else
        {
            // A destroyed player Rigidbody2D compares equal to null in Unity, so the joint lets go
            // once the player is gone.
            distanceJoint2D.enabled = false;

        }
    }
}
