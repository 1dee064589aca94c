/*
 * Drives a bot by steering toward the nearest player instead of reading a joystick. The steering
 * changes during timed daze, tired and trap phases, whose frequency and length depend on a random
 * level from 0 to 9.
 */
using System;
using System.Threading.Tasks;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using Random = UnityEngine.Random;

public class BotBalloonPlayer :  TNetBalloonPlayer
{
    public int level;

    public bool isDaze;

    public bool isTired;


    public bool isTrap;

    public bool isTraping;

    protected override void Awake()
    {
        // These flags make OnEnable skip the human-only listener and make Start skip camera
        // following.
        isBot=true;
        followCamera=false;
        base.Awake();
        level = Random.Range(0, 10);
        // At level 2 the bot is dazed every 300 frames for 2000 ms and tired every 1140 frames for
        // 4000 ms. Integer division gives level 3 a daze of 1750 ms.
        gameObject.GetOrAddComponent<ObservableUpdateTrigger>().UpdateAsObservable().SampleFrame(60 * (3+level)).Subscribe(async x =>
        {
                isDaze=true;
               await Task.Delay(1000 * (10 - level) / 4);
               isDaze=false;

        });
        gameObject.GetOrAddComponent<ObservableUpdateTrigger>().UpdateAsObservable().SampleFrame(60 * (17+level)).Subscribe(async x =>
        {
                isTired=true;
               await Task.Delay(1000 * (10 - level) / 2);
               isTired=false;

        });

        if(level>3){
            // Only levels 4 to 9 set traps. At level 5 a trap comes every 1080 frames and lasts
            // 4500 ms.
            gameObject.GetOrAddComponent<ObservableUpdateTrigger>().UpdateAsObservable().SampleFrame(60 * (28-level*2)).Subscribe(async x =>
            {
                    isTrap=true;
                await Task.Delay(1000 * (4+level) / 2);
                    isTrap=false;

            });
        }

    }
    

    public override void updateInput()
    {
        if (targetPlayer != null || findPlayer())
        {
            float distance=Vector3.Distance(transform.position,targetPlayer.transform.position);
            // A dazed bot far from its target returns without touching mInput, so it keeps
            // drifting in its last direction.
            if(isDaze&&distance>2f){
                return ;
            }

            if(isTired&&distance>3f){
                mInput=Vector3.zero;
                return ;
            }

            bool isLeft = transform.position.x - targetPlayer.transform.position.x > 0;

            if(isTrap||isTraping){
                MakeTrap(isLeft,distance);
                return;
            }

            // Once a unit direction exists, it is only rotated a few degrees per frame, so the bot
            // curves instead of snapping. A weaker input is reset to a horizontal push toward the
            // target.
            if(mInput.sqrMagnitude>=0.99f){
                Move(isLeft);
                return ;
            }else{
                mInput=new Vector3(isLeft?-1:1,0,0);
            }



        }
        else
        {
            mInput = Vector3.zero;
        }

    }

    public void MakeTrap(bool isLeft,float dis){
        // Beyond 3 units the trap ends and the bot approaches with a slight downward push. Within
        // 1.8 units it rotates the opposite way and sets isTraping, which keeps the trap going
        // after isTrap expires.
        if(dis>3){
            isTraping=false;
         mInput = new Vector3(isLeft?-1:1, 0, -0.05f);

        }else if(dis>1.8){
            mInput = new Vector3(isLeft?-1:1, 0, -0.05f);

        }else{
            Move(!isLeft);
            isTraping=true;

        }
    }

    public void Move(bool isLeft)
    {
        // level/2 is integer division, so level 5 gives 9 degrees, negated when the target is to
        // the left, as a rotation in the x-z plane that feeds the 2D force.
        float angle = (7+level/2) * (isLeft ? -1 : 1);
        mInput = Quaternion.Euler(0, angle, 0) * mInput;
    }
}
