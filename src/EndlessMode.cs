/*
 * Endless mode keeps the scene topped up with bots and scores kills. Every 30 frames the host
 * compares the player count with maxPlayers. Deaths arrive through Mode's message subscription;
 * each one awards points to up to two touching units and ends that character's game. A revive
 * request uses up one of canReviveCount and respawns the character, or ends its game when no
 * revives remain.
 */
using Character;
using Doozy.Engine;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using Weapon;

public class EndlessMode : Mode
{
    private void Awake()
    {
        modeName = "endless";
    }

    protected override void Start()
    {
        base.Start();
        Singleton<UIManager>.Instance.playUI.CountdownText.enabled = false;
        // SampleFrame(30) thins the Update stream so that Check runs once every 30 frames rather
        // than every frame.
        gameObject.GetOrAddComponent<ObservableUpdateTrigger>().UpdateAsObservable()
	        .SampleFrame(30)
	        .Subscribe(x =>
	        {
	            Check();
	        });


	}

    private void Update()
    {
    }


    public void Check()
    {
        // Only the host adjusts bots, and only while the game is not over.
        if (!Singleton<MatchCommunicationManager>.Instance.IsGameOver&&Singleton<MatchCommunicationManager>.Instance.IsHost)
        {
            GameObject[] bots = GameObject.FindGameObjectsWithTag("Player");
            // Example: with maxPlayers 8 and 5 tagged players, 3 bots are created; with 10
            // players, one BotFxxker is destroyed, so a surplus shrinks by one per check.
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
        print("OnBeKilled:" + touchUnitId1 + "," + touchUnitId2);
        var touchUnit1 = Singleton<UnitsManager>.Instance.GetUnit(touchUnitId1);
        if (touchUnit1 != null)
        {
            var touchUnitSource1 = touchUnit1.GetComponent<ScoreBehaviour>();
            // Example: a victim with score 200 gives the first unit 10 + 30 = 40 points here and
            // the second unit 10 + 20 = 30.
            var emessage = new MatchMessageAddScore()
            {
                score = 10+Mathf.RoundToInt( fxxker.score.score*0.15f),
                kill = 1,

            };
            touchUnit1.SendMatchStateMessage(emessage,MatchMessageTargetType.All);
            
        }
        var touchUnit2 = Singleton<UnitsManager>.Instance.GetUnit(touchUnitId2);
        if (touchUnit2 != null)
        {
            var touchUnitSource2 = touchUnit2.GetComponent<ScoreBehaviour>();

            var emessage = new MatchMessageAddScore()
            {
                score = 10+Mathf.RoundToInt(fxxker.score.score*0.1f),
                kill = 1
            };
            touchUnit2.SendMatchStateMessage(emessage,MatchMessageTargetType.All);

        }

        fxxker.GameOver();
    }

    public override void OnRevive(NakamaFxxker fxxker)
    {
        print("OnRevive");
        if (fxxker.canReviveCount > 0)
        {
            fxxker.canReviveCount--;
            fxxker.Respawn();
            Debug.Log("Revive");
        }
        else
        {
            fxxker.GameOver();
        }
    }
}
