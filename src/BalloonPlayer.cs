/*
 * Moves a balloon-carrying character with physics. Input is read each frame into mInput, and
 * FixedUpdate turns its x and z parts into a 2D force capped at maxMoveSpeed. While moving, the
 * body flips to face the nearest other player, which is searched for again every 60 frames and
 * whenever the stored one is gone. Balloons are joined to this body's Rigidbody2D, so Awake must
 * have cached it before SetBalloon runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using System;

public class BalloonPlayer : MonoBehaviour
{

    public float maxMoveSpeed = 5f;
    public float moveForce = 50f;
    public List<Rigidbody2D> balloons = new List<Rigidbody2D>();
    public Rigidbody2D weapon;
    protected VariableJoystick variableJoystick;
    protected Vector3 mInput;
    protected Rigidbody2D mRb;

    protected GameObject targetPlayer;
    public GameObject nameHud;
    protected float baseMass;
    protected float baseWeaponMass;



    protected virtual void Awake()
    {
        mRb = GetComponent<Rigidbody2D>();
        variableJoystick = FindObjectOfType<VariableJoystick>();
        gameObject.GetOrAddComponent<ObservableUpdateTrigger>().UpdateAsObservable().SampleFrame(60).Subscribe(x =>
        {
            findPlayer();

        });

    }
    protected virtual void Start()
    {
        foreach (var item in balloons)
        {
            if (item != null)
            {
                SetBalloon(item);

            }
        }
        SetWeapon(weapon);


    }

    public void SetWeapon(Rigidbody2D weapon)
    {
        if (weapon)
        {
            // Keeps the unscaled mass so that score-based resizing scales from it and does not
            // compound.
            baseWeaponMass = weapon.mass;
        }
        this.weapon = weapon;
    }

    public void DestoryWeapon()
    {
        if (weapon)
        {
            Destroy(weapon.gameObject);
        }
        weapon = null;
    }

    public void AddBalloon(Rigidbody2D balloon)
    {
        balloons.Add(balloon);
        SetBalloon(balloon);

    }
    public void SetBalloon(Rigidbody2D balloon)
    {
        DistanceJoint2D jt = balloon.GetComponent<DistanceJoint2D>();
        jt.connectedBody = this.mRb;
        BalloonController controller = balloon.GetComponent<BalloonController>();
        controller.SetPlayer(this.mRb);
    }

    // Update is called once per frame
    protected virtual void Update()
    {
        updateInput();
    }

    void FixedUpdate()
    {
        if (!mInput.Equals(Vector3.zero))
        {
            if (targetPlayer != null || findPlayer())
            {
                // isLeft means this body is to the right of its target. The body flips when the
                // sign of its scale disagrees with the target's side.
                bool isLeft = transform.position.x - targetPlayer.transform.position.x > 0;
                if ((transform.localScale.x > 0 && isLeft) || transform.localScale.x < 0 && !isLeft)
                {
                    GameUtil.FlipWithoutChildren(transform);
                }


            }
            // The joystick's vertical axis was stored in z, so z becomes the 2D y force: input
            // (1,0,0) with moveForce 50 gives (50,0). A velocity of (6,8), magnitude 10, is cut
            // back to (3,4) at the default cap of 5.
            mRb.AddForce(new Vector2(mInput.x, mInput.z) * moveForce);
            if (mRb.velocity.magnitude > maxMoveSpeed)
            {
                mRb.velocity = mRb.velocity.normalized * maxMoveSpeed;
            }
        }
    }

    public virtual void updateInput()
    {
        // Without a joystick, mInput is left as it is, so values set elsewhere keep driving
        // FixedUpdate.
        if (variableJoystick == null)
        {
            return;
        }
        mInput = (Vector3.forward * variableJoystick.Vertical) + (Vector3.right * variableJoystick.Horizontal);
    }

    public bool findPlayer()
    {
        // Unity's overloaded equality makes a destroyed component equal null, which stops the
        // frame-sampled callback from searching after destruction.
        if (this == null)
        {
            return false;
        }
        GameObject[] objs = GameObject.FindGameObjectsWithTag("Player");
        if (objs == null || objs.Length == 0)
        {
            return false;
        }
        float minDistance = float.MaxValue;
        bool found = false;
        // Keeps the closest Player-tagged object other than this one. If none qualifies,
        // targetPlayer keeps its previous value and false is returned.
        foreach (var obj in objs)
        {
            if (!obj.gameObject.Equals(gameObject))
            {
                float dis = Vector3.Distance(transform.position, obj.transform.position);
                if (dis < minDistance)
                {
                    targetPlayer = obj;
                    minDistance = dis;
                    found = true;

                }



            }

        }
        return found;
    }
}
