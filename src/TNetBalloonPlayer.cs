/*
 * Networks a balloon player with TNet. Only the owning client reads input; it sends that input
 * when it changes and its rigidbody state at a fixed rate, both saved for later joiners. Other
 * clients apply these through remote calls and simulate with the input they receive. Score changes
 * resize the body, the weapon and the owner's camera. A kill credits the last toucher, and the
 * victim's owner then destroys a bot, asks for a revive or ends the game.
 */
using UnityEngine;
using TNet;
using System;
using Random = UnityEngine.Random;
using UniRx;
using UniRx.Triggers;
using Com.LuisPedroFonseca.ProCamera2D;
using Doozy.Engine;
[RequireComponent(typeof(TNObject))]
public class TNetBalloonPlayer : BalloonPlayer
{

    [NonSerialized] public TNObject tno;
    [Range(1, 20f)] public float inputUpdates = 10f;
    [Range(0.25f, 5f)] public float rigidbodyUpdates = 5f;

    protected Vector3 mLastInput;
    protected float mLastInputSend = 0f;
    protected float mNextRB = 0f;


    protected bool followCamera=true;
    public byte reviveCount = 1;
    public bool isBot;
    public uint lastTouchUid;
    public bool needShowAds;
    public float surviveTime;
    public string displayName;

    public int score{get;private set;}
    public int kill{get;private set;}

    protected override void Awake()
    {
        base.Awake();
        tno = GetComponent<TNObject>();

    }

    protected override void Start()
    {
        base.Start();
        if (tno.isMine && followCamera) {
            ProCamera2D pc = FindObjectOfType<ProCamera2D>();

            pc.AddCameraTarget(transform);


        }
        var nameColor = Color.white;
        if (tno.isMine&&!isBot)
        {
            nameColor = new Color(254 / 255f, 231 / 255f, 97 / 255f);
            Singleton<BalloonManager>.Instance.myPlayer = this;
        }
        nameHud = NameUtils.CreateHudText(displayName, 0.8f, transform, nameColor);

    }

    protected override void Update()
    {

        // Remote copies skip input reading, so their mInput comes only from SetInput, and
        // FixedUpdate moves them with it.
        if (!tno.isMine) return;
        surviveTime+=Time.deltaTime;
        base.Update();
        float time = Time.time;
        float delta = time - mLastInputSend;
        float th = 1f / inputUpdates;

        // With inputUpdates 10 (th 0.1), any change is sent 0.06 s after the last send. After 0.3
        // s the tolerance is Clamp01(0.2)*0.5 = 0.1, and it peaks at 0.5 from 1.1 s on.
        if (delta > 0.05f)
        {

            // 0 - 0.5: custom to input because we don't want to send too many updates
            float customTh = Mathf.Clamp01(delta - th) * 0.5f;

            if (Tools.IsNotEqual(mLastInput.x, mInput.x, customTh) ||
                Tools.IsNotEqual(mLastInput.z, mInput.z, customTh))
            {
                mLastInputSend = time;
                mLastInput = mInput;
                tno.Send("SetInput", Target.OthersSaved, mInput);
            }
        }

        if (mNextRB < time)
        {
            // With rigidbodyUpdates 5, the full body state is sent every 0.2 s whatever the input
            // does.
            mNextRB = time + 1f / rigidbodyUpdates;
            tno.Send("SetRB", Target.OthersSaved, mRb.position, mRb.rotation, mRb.velocity, mRb.angularVelocity);
        }
    }

    [TNet.RFC]
    protected void SetRB(Vector2 pos, float rot, Vector2 vel, float angVel)
    {
        mRb.position = pos;
        mRb.rotation = rot;
        mRb.velocity = vel;
        mRb.angularVelocity = angVel;
    }
    [TNet.RFC]
    protected void SetInput(Vector3 v)
    {
        mInput = v;
    }

    [TNet.RFC]
    public  void SetScore(int s,int kill)
    {
        score=s;
        this.kill=kill;
        MessageBroker.Default.Publish(new GameLeaderBoardData(name,displayName, score,this.kill,tno.isMine&&!isBot));
        // Size grows with the square root of score: 200 points give about 1.41. That factor scales
        // the weapon mass from its base and the body scale, and the x sign is kept so the facing
        // survives.
        float size = Mathf.Sqrt(1 + 0.005f * s);
        if (weapon)
        {
            weapon.mass = size * baseWeaponMass;
        }
        bool isLeft = transform.localScale.x < 0;
        transform.localScale = size * new Vector3(isLeft?-1:1, 1, 1);
        if (tno.isMine && followCamera)
        {
            var pc = FindObjectOfType<ProCamera2DPixelPerfect>();
            
            // Fewer pixels per unit zooms out as the player grows, so size 1.41 gives about 3.54.
            pc.PixelsPerUnit = 5 / size;
            pc.ResizeCameraToPixelPerfect();
        }

    }

    [TNet.RFC]
    protected void BeKilled(uint killerId)
    {
        // This runs on every client, but only the killer's owner sends the new score, so the
        // credit is applied once. A killer at 50 who kills a victim at 120 gets 50+10+12 = 72 and
        // one more kill.
        TNObject killer = TNObject.Find(tno.channelID, killerId);
        if (killer != null)
        {
            if (killer.isMine)
            {
                var player = killer.GetComponent<TNetBalloonPlayer>();
                killer.Send("SetScore", Target.AllSaved,player.score+10+Mathf.RoundToInt(score*0.1f),player.kill+1);
            }
        }
        if (tno.isMine)
        {
            if(isBot){
                tno.DestroySelf();

            }else if(Singleton<BalloonManager>.Instance.canRevive()){
                GameEventMessage.SendEvent("NeedRevive");
            }else{
                GameOver();
            }
            
        }

    }

    void OnEnable()
    {
        // Only the local human listens for revive events, so bots and remote copies ignore them.
        if (tno.isMine && !isBot)
        {
            Message.AddListener<GameEventMessage>(OnMessage);

        }
    }

    void OnDisable()
    {
        if (tno.isMine && !isBot)
        {
            Message.RemoveListener<GameEventMessage>(OnMessage);
        }
    }
    private void OnMessage(GameEventMessage message)
    {
        if ("ReviveByAds".Equals(message.EventName))
        {
            needShowAds=true;
            Revive();
        }
        else if ("ReviveByGold".Equals(message.EventName))
        {
            Revive();
        }

        
    }

    public void Revive()
    {
        print("Revive"+reviveCount);
        if (tno.isMine &&!isBot)
        {

            // Each revive uses one count and puts the body and weapon at a spawn point, at rest,
            // with the weapon's starting -60 degree tilt.
            if (reviveCount>0)
            {
                reviveCount--;
                transform.position = GameUtil.getSpawnPoint();
                mRb.velocity=Vector2.zero;
                weapon.transform.position = transform.position;
                weapon.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -60));
                weapon.velocity=Vector2.zero;
                print("Revive");

            }
            else
            {
                GameOver();



            }



        }
    }

    public void GameOver()
    {
        print("GameOver");
        if(tno.isMine){
            GameEventMessage.SendEvent("GameOver");

        }
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        TNObject tno = other.gameObject.GetComponentInParent<TNObject>();
        if (tno == null)
        {
            tno = other.gameObject.GetComponent<TNObject>();
        }
        if (tno != null)
        {
            if (tno.uid != this.tno.uid)
            {
                // Body contacts record the last toucher the same way weapon hits do, ignoring this
                // object's own network id.
                lastTouchUid = tno.uid;
            }
        }

    }
    private void OnDestroy()
    {
        // Announces removal under the game object name, which the creator set to the user or bot
        // name.
        MessageBroker.Default.Publish(("OnDestroy", name));
    }

}
