/*
 * Football mode. On start it hides the countdown and leaderboard, adds one bot unless the match is
 * local two-player, and places the ball. A "CreateBall" game event received while the component is
 * enabled places the ball again.
 */
using Doozy.Engine;
using UnityEngine;

public class BallMode : Mode
{
	public GameObject ballPrefab;

	public Vector3 createPosition;
	
	private void Awake()
	{
		modeName = "football";
	}

	protected override void Start()
	{
		base.Start();
		Singleton<UIManager>.Instance.playUI.CountdownText.enabled = false;
		SetActiveChild(Singleton<UIManager>.Instance.playUI.GameLeaderBoard.transform,false);
		if (!Singleton<MatchCommunicationManager>.Instance.isLocalTwo)
		{
			CreateBotFxxker();
		}
		CreateBall();
	}
	

	private void OnEnable()
	{
		Message.AddListener<GameEventMessage>(OnMessage);
	}
	

	private void OnDisable()
	{
		Message.RemoveListener<GameEventMessage>(OnMessage);
	}
	private void OnMessage(GameEventMessage message)
	{
		if ("CreateBall".Equals(message.EventName))
		{
			CreateBall();
		}
	}

	public void CreateBall()
	{
		
		// Reuses an existing "Ball"-tagged object: an active ball is left alone, a disabled one is
		// re-enabled and moved to createPosition, and a new one is instantiated only when no ball
		// exists.
		GameObject ball = GameObject.FindGameObjectWithTag("Ball");
		if (ball != null)
		{
			BallBehaviour behaviour = ball.gameObject.GetComponent<BallBehaviour>();
			if (!behaviour.isDisable)
			{ 
				return; }

			behaviour.SetEnable();
			behaviour.transform.position = createPosition;



			return;
		}

		Instantiate(ballPrefab, createPosition, Quaternion.identity);
	}
}
