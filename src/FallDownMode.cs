/*
 * Last-one-standing mode, ranked by order of death. Start hides the countdown and leaderboard and
 * spawns bots for player slots 3 and 4, plus slot 2 unless the match is local two-player. It also
 * seeds the game-over record. Each death assigns the next rank, counting down from maxPlayers, and
 * freezes the character. The game ends once the local player has died, or once both local players
 * have died in local two-player.
 */
using Character;
using Doozy.Engine;
using DG.Tweening;
using UnityEngine;
using Weapon;

public class FallDownMode : Mode
{
	public int totalSecond = 150;
	public int lastSecond;
	
	private Sequence tickerSequence;
	
	public float gameTime;

	public int rank;

	public int mineCount;

	private int playerRank0;
	private int playerRank1;
	private int gameOverRank;
	
	private void Awake()
	{
		modeName = "falldown";
	}

	protected override void Start()
	{
		base.Start();
		Singleton<UIManager>.Instance.playUI.CountdownText.enabled = false;
		SetActiveChild(Singleton<UIManager>.Instance.playUI.GameLeaderBoard.transform,false);
		if (tickerSequence != null) tickerSequence.Kill();
		if (!Singleton<MatchCommunicationManager>.Instance.isLocalTwo)
		{
			CreateBotFxxker(2);
		}
		CreateBotFxxker(3);
		CreateBotFxxker(4);
		SetGameOverData();
	}

	private void OnDisable()
	{
		if (tickerSequence != null) tickerSequence.Kill();
	}

	private void Update()
	{
		gameTime += Time.deltaTime;
	}
	public Sequence CreateTickerSequence()
	{
		var seq = DOTween.Sequence();
		seq.AppendCallback(ChangeText);
		seq.AppendInterval(1);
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
				kill = 1
			};
			touchUnit1.SendMatchStateMessage(emessage,MatchMessageTargetType.All);
			
		}
		var touchUnit2 = Singleton<UnitsManager>.Instance.GetUnit(touchUnitId2);
		if (touchUnit2 != null)
		{
			var touchUnitSource2 = touchUnit2.GetComponent<ScoreBehaviour>();

			// Unlike the first unit, the second gets no base 10: a victim with score 200 gives 20
			// here and 10 + 40 = 50 to the first unit.
			var emessage = new MatchMessageAddScore()
			{
				score = Mathf.RoundToInt(fxxker.score.score*0.1f),
				kill = 1
			};
			touchUnit2.SendMatchStateMessage(emessage,MatchMessageTargetType.All);

		}
		
		// rank counts earlier deaths, so with maxPlayers 8 the first character to die gets rank 8
		// and the next gets 7. The rank also replaces the score.
		fxxker.score.rank = maxPlayers - rank;
		fxxker.score.score = fxxker.score.rank;
		if (fxxker.unit.isMine)
		{
			mineCount++;
			// A character with playerIndex 2 records into playerRank1; any other index records
			// into playerRank0.
			if (fxxker.playerIndex != 2)
			{
				playerRank0 = fxxker.score.rank;
			}
			else
			{
				playerRank1 = fxxker.score.rank;
			}

			if (Singleton<MatchCommunicationManager>.Instance.isLocalTwo)
			{
				if (mineCount >= 2)
				{
					GameOver();
				}
			}
			else
			{
				GameOver();
			}
		}

		print(fxxker.score.rank);
		fxxker.Frozen();
		// Incremented only after use, so the next death's rank is one lower.
		rank++;
	}

	public void GameOver()
	{
		SetGameOverData();
		Singleton<MatchCommunicationManager>.Instance.LeaveGame();
		GameEventMessage.SendEvent("GameOver");

	}

	public void SetGameOverData()
	{
		// A rank still at zero falls back to maxPlayers. In local two-player the smaller of the
		// two ranks is reported; for example, ranks 5 and 8 give 5.
		playerRank0 = playerRank0 != 0 ? playerRank0 : maxPlayers;
		if (Singleton<MatchCommunicationManager>.Instance.isLocalTwo)
		{
			playerRank1 = playerRank1 != 0 ? playerRank1 : maxPlayers;
			gameOverRank = playerRank0 < playerRank1 ? playerRank0 : playerRank1;
		}
		else
		{
			playerRank1 = 0;
			gameOverRank = playerRank0;
		}
		Singleton<GameDataManager>.Instance.gameOver = new GameOverData()
		{
			game_type = Singleton<MatchCommunicationManager>.Instance.mode.modeName,
			suffix = Singleton<AdvertisingManager>.Instance.isIgnoreAd ? "_english" : "",
			time = gameTime,
			watchAd = 0,
			score = playerRank0,
			extra_score = playerRank1,
			kill = 0,
			rank = gameOverRank,
		};
	}
}
