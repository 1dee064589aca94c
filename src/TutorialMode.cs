/*
 * Tutorial mode without scoring. Start turns off the countdown, leaderboard and back button that
 * Mode's Start turned on, and any kill simply respawns the victim. It also offers a countdown
 * sequence and a host bot top-up check like the timed mode, with bot creation written inline.
 */
using Character;
using Doozy.Engine;
using DG.Tweening;
using UnityEngine;
using Weapon;

public class TutorialMode : Mode
{
	public int totalSecond = 150;
	public int lastSecond;
	private Sequence tickerSequence;

	private void Awake()
	{
		modeName = "tutorial";
	}

	protected override void Start()
	{
		base.Start();
		Singleton<UIManager>.Instance.playUI.CountdownText.enabled = false;
		SetActiveChild(Singleton<UIManager>.Instance.playUI.GameLeaderBoard.transform,false);
		print(Singleton<UIManager>.Instance.playUI.BackButton.name);
		// Hidden after base.Start shows it, so the order of these calls matters.
		Singleton<UIManager>.Instance.playUI.BackButton.gameObject.SetActive(false);
	}

	private void OnDisable()
	{
	}

	private void Update()
	{
	}

	public Sequence CreateTickerSequence()
	{
		var seq = DOTween.Sequence();
		seq.AppendCallback(ChangeText);
		seq.AppendInterval(1);
		// Runs one loop more than totalSecond; each loop decrements lastSecond and waits one
		// second, and values at or below zero call LeaveGame.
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
		// Bots are adjusted only by the host while the game is not over; a surplus loses one
		// BotFxxker per call.
		if (!Singleton<MatchCommunicationManager>.Instance.IsGameOver&&Singleton<MatchCommunicationManager>.Instance.IsHost)
		{
			GameObject[] bots = GameObject.FindGameObjectsWithTag("Player");
			int less = maxPlayers - bots.Length;
			if (less > 0)
			{
				for (int i = 0; i < less; ++i)
				{
					string character = "Prefabs/Characters/Kight";
					string weapon = "Prefabs/Weapon/Hammer";

					ProductData charData = Singleton<ShopManager>.Instance.RandomProductByCategory(ProductCategory.Character);
					ProductData weaponData = Singleton<ShopManager>.Instance.RandomProductByCategory(ProductCategory.Weapon);

					// Falls back to the default prefab paths when either random pick is null.
					if (charData == null || weaponData == null)
					{
						Debug.LogError("no character or no weapon");
					}
					else
					{
						character = charData.prefabPath;
						weapon = weaponData.prefabPath;
					}

					// Passes -1 as the player id, matching the default in Mode.CreateBotFxxker.
					Singleton<FxxkerPlayManager>.Instance.CreateFxxker(character
						,weapon, NameUtils.GenerateName(),null,true,-1);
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
       
		fxxker.Respawn();

	}
}
