/*
 * Wraps an opcode with its serialized message bytes so a message can be stored and replayed later,
 * as MatchMessageUnitsUpdated does.
 */
using MessagePack;
using UnityEngine;

[MessagePackObject]
public class MatchMessagePack
{

    [Key(0)]
    public MatchMessageType opCode;

    [Key(1)]
    public byte[] message;

    
    public  MatchMessagePack(MatchMessageType opCode,byte[] message)
    {
        this.opCode = opCode;
        this.message = message;
    }
}
