using UnityEngine;
using UnityEngine.SceneManagement;

public class BalloonManager : Singleton<BalloonManager>
{
    public TNetBalloonPlayer myPlayer;
    void Awake()
    {
    }
}
