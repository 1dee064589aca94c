/*
 * Timed mode. Start builds a one-second countdown, and every 30 frames the host tops bots up to
 * maxPlayers or removes one surplus bot. Kills award points to up to two units and respawn the
 * victim. The match is left once the countdown reaches zero.
 */
using Character;
using Doozy.Engine;
using DG.Tweening;
using UnityEngine;
using Weapon;
using UniRx;
using UniRx.Triggers;

public class TimeMode : Mode
{
	public int totalSecond = 150;
	public int lastSecond;
	private Sequence tickerSequence;

	private void Awake()
	{
		modeName = "time";
	}

	protected override void Start()
	{
		base.Start();
		// Kills any earlier ticker before starting a new one.
		if (tickerSequence != null) tickerSequence.Kill();
		tickerSequence = CreateTickerSequence();

		gameObject.GetOrAddComponent<ObservableUpdateTrigger>().UpdateAsObservable()
			.SampleFrame(30)
			.Subscribe(x =>
			{
				Check();
			});
	}

	private void OnDisable()
	{
		if (tickerSequence != null) tickerSequence.Kill();
	}

	private void Update()
	{
	}

	public Sequence CreateTickerSequence()
	{
		var seq = DOTween.Sequence();
		seq.AppendCallback(ChangeText);
		seq.AppendInterval(1);
		// OnStart resets lastSecond to totalSecond; each loop then decrements it and waits one
		// second. There is one loop more than totalSecond, and Mathf.Max keeps the display from
		// showing negative values.
		seq.SetLoops(totalSecond + 1);
		seq.OnStart(() => { lastSecond = totalSecond; });
		seq.SetAutoKill();
		return seq;
	}

	public void ChangeText()
	{
		lastSecond--;
		OnSecondChanged(lastSecond);
	}

	public void OnSecondChanged(int value)
	{
		if (Singleton<UIManager>.Instance.playUI.CountdownText)
		{
			Singleton<UIManager>.Instance.playUI.CountdownText.text = GameUtil.ToMinuteSecondString(Mathf.Max(0,value));
		}
		if (value <= 0)
		{
			Singleton<MatchCommunicationManager>.Instance.LeaveGame();
		}
	}

	public void Check()
	{
		if (!Singleton<MatchCommunicationManager>.Instance.IsGameOver&&Singleton<MatchCommunicationManager>.Instance.IsHost)
		{
			GameObject[] bots = GameObject.FindGameObjectsWithTag("Player");
			// Example: with maxPlayers 8, six tagged players add 2 bots, while nine remove a
			// single BotFxxker on this check.
			int less = maxPlayers - bots.Length;
			if (less > 0)
			{
				for (int i = 0; i < less; ++i)
				{
					CreateBotFxxker();
				}
			}
			else if (less < 0)
			{
				foreach (var go in bots)
				{
					BotFxxker fxxker = go.GetComponent<BotFxxker>();
					if (fxxker != null)
					{
						Destroy(fxxker.gameObject);
						break;
					}
				}
			}
		}
	}

	public override void OnBeKilled(NakamaFxxker fxxker, long touchUnitId1,long touchUnitId2)
	{
		print("OnBeKilled");
		var touchUnit1 = Singleton<UnitsManager>.Instance.GetUnit(touchUnitId1);
		if (touchUnit1 != null)
		{
			var touchUnitSource1 = touchUnit1.GetComponent<ScoreBehaviour>();
			var emessage = new MatchMessageAddScore()
			{
				score = 10+Mathf.RoundToInt( fxxker.score.score*0.2f),
				kill = 1,

			};
			touchUnit1.SendMatchStateMessage(emessage,MatchMessageTargetType.All);
			
		}
		var touchUnit2 = Singleton<UnitsManager>.Instance.GetUnit(touchUnitId2);
		if (touchUnit2 != null)
		{
			var touchUnitSource2 = touchUnit2.GetComponent<ScoreBehaviour>();

			// A victim with score 200 gives the first unit 10 + 40 = 50 and the second only 20,
			// with no base bonus.
			var emessage = new MatchMessageAddScore()
			{
				score = Mathf.RoundToInt(fxxker.score.score*0.1f),
				kill = 1
			};
			touchUnit2.SendMatchStateMessage(emessage,MatchMessageTargetType.All);

		}
        
		fxxker.Respawn();

	}
}
