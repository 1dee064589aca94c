// Stand-in for UniRx on System.Reactive: MessageBroker, the Update trigger and SampleFrame.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using UnityEngine;

namespace UniRx
{
    public class MessageBroker
    {
        public static MessageBroker Default { get; internal set; } = new MessageBroker();
        private readonly Dictionary<Type, object> subjects = new Dictionary<Type, object>();

        public void Publish<T>(T message)
        {
            if (subjects.TryGetValue(typeof(T), out var subject)) ((Subject<T>)subject).OnNext(message);
        }

        public IObservable<T> Receive<T>()
        {
            if (!subjects.TryGetValue(typeof(T), out var subject)) subjects[typeof(T)] = subject = new Subject<T>();
            return (IObservable<T>)subject;
        }
    }

    public static class ObservableExtensions
    {
        /// <summary>Passes on the latest value once every frameCount frames.</summary>
        public static IObservable<T> SampleFrame<T>(this IObservable<T> source, int frameCount) => Observable.Create<T>(observer =>
        {
            int last = Time.frameCount;
            return source.Subscribe(x =>
            {
                // A value passes only if it arrives frameCount or more frames after the last one
                // passed, and skipped values are dropped. UniRx instead emits the latest value on
                // each frameCount-frame tick.
                if (Time.frameCount - last < frameCount) return;
                last = Time.frameCount;
                observer.OnNext(x);
            }, observer.OnError, observer.OnCompleted);
        });
    }
}

namespace UniRx.Triggers
{
    public class ObservableUpdateTrigger : MonoBehaviour
    {
        private readonly Subject<Unit> update = new Subject<Unit>();
        public IObservable<Unit> UpdateAsObservable() => update;
        private void Update() => update.OnNext(Unit.Default);
        private void OnDestroy() => update.OnCompleted();
    }

    public class ObservableFixedUpdateTrigger : MonoBehaviour { }

    public static class ObservableTriggerExtensions
    {
        public static IObservable<Unit> UpdateAsObservable(this Component component) =>
            (component.GetComponent<ObservableUpdateTrigger>() ?? component.gameObject.AddComponent<ObservableUpdateTrigger>()).UpdateAsObservable();
    }
}
