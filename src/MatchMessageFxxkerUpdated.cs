/*
 * Network state update for one character. On receipt it forwards the movement input and applies
 * any packed SmoothSync state to the unit. It then overwrites the character's score stats with the
 * sent values.
 */
using MessagePack;
using Nakama;
using Smooth;
using UnityEngine;

[MessagePackObject]
public class MatchMessageFxxkerUpdated : MatchMessage
{
    [Key(2)]
    public Vector2 input;

    [Key(3)]
    public byte[] smoothSync;

    [Key(4)] public int score;
    [Key(5)] public int kill;
    [Key(6)] public int weight;
    [Key(7)] public int power;
    [Key(8)] public int energy;
    [Key(9)] public int lucky;
    [Key(10)] public int field;


    public override void OnInvoke(IUserPresence userPresence)
    {
        // Nothing happens when the target unit no longer exists.
        if (unit)
        {
            NakamaFxxker fxxker = unit.GetComponent<NakamaFxxker>();
            if (fxxker.fxxker)
            {
                fxxker.fxxker.SetInput(input);
            }
            // A null or empty payload skips position sync. Otherwise the bytes are read back into
            // a NetworkStateNakama for this unit and passed to its SmoothSync with needSmoothSync
            // set.
            if (smoothSync != null && smoothSync.Length > 0)
            {
                NetworkStateNakama state = new NetworkStateNakama();
                System.IO.BinaryReader reader = new System.IO.BinaryReader(new System.IO.MemoryStream(smoothSync));
                state.Deserialize(reader, unit);
                state.smoothSync.needSmoothSync = true;
                state.smoothSync.OnSync(state);
            }
            fxxker.score.score = score;
            fxxker.score.kill = kill;
			fxxker.score.weight = weight;
			fxxker.score.power = power;
			fxxker.score.energy = energy;
			fxxker.score.lucky = lucky;
			fxxker.score.field = field;
        }
    }

}
