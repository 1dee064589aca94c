using Nakama;
using UnityEngine;
using UnityGifDecoder;

public class ChatManager : Singleton<ChatManager>
{
}
