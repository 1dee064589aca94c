/*
 * Empty singleton that holds a place for chat features.
 */
using Nakama;
using UnityEngine;

public class ChatManager : Singleton<ChatManager>
{
}
