// Stand-in for Doozy UI: game events, popups and buttons. What is shown and sent is written to the console, this stand-in's screen.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Doozy.Engine
{
    public static class Message
    {
        private static readonly Dictionary<Type, Delegate> listeners = new Dictionary<Type, Delegate>();

        public static void AddListener<T>(Action<T> callback) =>
            listeners[typeof(T)] = Delegate.Combine(listeners.GetValueOrDefault(typeof(T)), callback);

        public static void RemoveListener<T>(Action<T> callback) =>
            listeners[typeof(T)] = Delegate.Remove(listeners.GetValueOrDefault(typeof(T)), callback);

        public static void Send<T>(T message) => (listeners.GetValueOrDefault(typeof(T)) as Action<T>)?.Invoke(message);

        internal static void Reset() => listeners.Clear();
    }

    public class GameEventMessage
    {
        public string EventName;

        public static void SendEvent(string eventName)
        {
            Debug.Log("[Event] " + eventName);
            Message.Send(new GameEventMessage { EventName = eventName });
        }
    }
}

namespace Doozy.Engine.UI
{
    public class UIButton : MonoBehaviour
    {
        private UnityAction onClick;
        public bool Interactable { get; set; } = true;
        public string LabelText { get; private set; }

        public void SetLabelText(string text) => LabelText = text;
        internal void SetOnClick(UnityAction callback) => onClick = callback;

        public void ExecuteClick()
        {
            if (Interactable && gameObject.activeInHierarchy) onClick?.Invoke();
        }
    }

    public class UIPopupContentReferences
    {
        internal GameObject owner;
        public List<string> Labels = new List<string>();
        public List<UIButton> Buttons = new List<UIButton>();

        public void SetLabelsTexts(params string[] texts) => Labels = texts.ToList();

        /// <summary>Gives the popup one button per callback, in order.</summary>
        public void SetButtonsCallbacks(params UnityAction[] callbacks)
        {
            for (int i = 0; i < callbacks.Length; i++)
            {
                if (i == Buttons.Count)
                {
                    var go = new GameObject("Button " + i);
                    go.transform.SetParent(owner.transform);
                    Buttons.Add(go.AddComponent<UIButton>());
                }
                Buttons[i].SetOnClick(callbacks[i]);
            }
        }
    }

    public class UIPopup : MonoBehaviour
    {
        public static readonly List<UIPopup> VisiblePopups = new List<UIPopup>();
        public string PopupName;
        public UIPopupContentReferences Data = new UIPopupContentReferences();
        public bool HideOnClickAnywhere = true;
        public bool HideOnBackButton = true;
        public bool HideOnClickOverlay = true;
        public bool IsVisible => VisiblePopups.Contains(this);

        /// <summary>
        /// This stub always builds a new, empty popup object with no buttons, unlike Doozy's
        /// GetPopup, which clones the prefab registered under that name in its popup database and
        /// returns null for an unknown name.
        /// </summary>
        public static UIPopup GetPopup(string popupName)
        {
            var popup = new GameObject(popupName).AddComponent<UIPopup>();
            popup.PopupName = popupName;
            popup.Data.owner = popup.gameObject;
            return popup;
        }

        public void Show()
        {
            VisiblePopups.Add(this);
            Debug.Log($"[Popup] {PopupName}: {string.Join(" / ", Data.Labels)}");
        }

        public void Hide(bool instantAction = false)
        {
            if (VisiblePopups.Remove(this)) Debug.Log("[Popup hidden] " + PopupName);
            Destroy(gameObject);
        }
    }
}
