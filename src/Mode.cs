/*
 * Base class for game modes. Start shows the countdown, leaderboard and back button, then
 * subscribes to kill tuples and "Revive" requests on the MessageBroker. These are routed to the
 * virtual OnBeKilled and OnRevive, which do nothing here. OnDestroy disposes both subscriptions.
 * Subclasses call base.Start first and then hide the UI they do not use.
 */
using System;
using Character;
using Doozy.Engine;
using Nakama;
using UniRx;
using UnityEngine;
using Weapon;

public class Mode : MonoBehaviour
{
	public int maxPlayers = 8;

	public string modeName = "endless";

	private IDisposable killDisposable;

	private IDisposable reviveDisposable;
	// Start is called before the first frame update
	protected virtual void Start()
	{
		Debug.Log("Mode Start");
		Singleton<UIManager>.Instance.playUI.CountdownText.enabled = true;
		SetActiveChild(Singleton<UIManager>.Instance.playUI.GameLeaderBoard.transform,true);
		Singleton<UIManager>.Instance.playUI.BackButton.gameObject.SetActive(true);
		// The tuple carries the dead character and the ids of two units that subclasses look up
		// and reward.
		killDisposable = MessageBroker.Default.Receive<(NakamaFxxker,long,long)>().Subscribe(x=>
		{
			OnBeKilled(x.Item1,x.Item2,x.Item3);
		});
		reviveDisposable = MessageBroker.Default.Receive<(string,NakamaFxxker)>().Subscribe((x) =>
		{
				
			if ("Revive".Equals(x.Item1))
			{
				OnRevive(x.Item2);
			}
		});
		
	}

	public void SetActiveChild(Transform parent,bool active)
	{
		foreach (Transform tr in parent)
		{
			tr.gameObject.SetActive(active);
		}
	}

	public void CreateBotFxxker(int playerId = -1)
	{
		// Fallback prefab paths, used when the shop returns no random character or no random
		// weapon; both picks must be present for either path to be replaced.
		string character = "Prefabs/Characters/Kight";
		string weapon = "Prefabs/Weapon/Hammer";

		ProductData charData = Singleton<ShopManager>.Instance.RandomProductByCategory(ProductCategory.Character);
		ProductData weaponData = Singleton<ShopManager>.Instance.RandomProductByCategory(ProductCategory.Weapon);

		if (charData == null || weaponData == null)
		{
			Debug.LogError("no character or no weapon");
		}
		else
		{
			character = charData.prefabPath;
			weapon = weaponData.prefabPath;
		}

		// playerId defaults to -1 and is passed straight through.
		Singleton<FxxkerPlayManager>.Instance.CreateFxxker(character
			,weapon, NameUtils.GenerateName(),null,true,playerId);
	}

	public virtual void OnBeKilled(NakamaFxxker fxxker, long touchUnitId1,long touchUnitId2)
	{
	}
	
	public virtual void OnRevive(NakamaFxxker fxxker){
		
	}
	
	private void OnDestroy()
	{
		Debug.Log("Mode OnDestroy");
		if(killDisposable != null) killDisposable.Dispose();
		if(reviveDisposable != null) reviveDisposable.Dispose();
	}
}
