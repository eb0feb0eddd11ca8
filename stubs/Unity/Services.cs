// Stand-in for the Unity engine's events, object pool, event system and URP volume, and for LeanTween and
// TextMeshPro's input field: the members the scripts call.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    public abstract class UnityEventBase<TAction> where TAction : Delegate
    {
        protected readonly List<TAction> calls = new();
        public void AddListener(TAction call) => calls.Add(call);

        /// <summary>Removes every registration of the call.</summary>
        public void RemoveListener(TAction call) => calls.RemoveAll(c => c.Equals(call));
    }

    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0) => Array.ForEach(calls.ToArray(), call => call(arg0));
    }

    public class UnityEvent<T0, T1> : UnityEventBase<UnityAction<T0, T1>>
    {
        public void Invoke(T0 arg0, T1 arg1) => Array.ForEach(calls.ToArray(), call => call(arg0, arg1));
    }
}

namespace UnityEngine.Pool
{
    /// <summary>Released objects are reused; past maxSize they are destroyed.</summary>
    public class ObjectPool<T> where T : class
    {
        readonly Stack<T> free = new();
        readonly Func<T> create;
        readonly Action<T> onGet, onRelease, onDestroy;
        readonly bool collectionCheck;
        readonly int maxSize;

        /// <summary>
        /// Unity's ObjectPool throws when createFunc is null or maxSize is not above zero; this
        /// stub checks neither.
        /// </summary>
        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null,
            Action<T> actionOnDestroy = null, bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            create = createFunc;
            onGet = actionOnGet;
            onRelease = actionOnRelease;
            onDestroy = actionOnDestroy;
            this.collectionCheck = collectionCheck;
            this.maxSize = maxSize;
        }

        public T Get()
        {
            var item = free.Count > 0 ? free.Pop() : create();
            onGet?.Invoke(item);
            return item;
        }

        public void Release(T item)
        {
            if (collectionCheck && free.Contains(item))
                throw new InvalidOperationException("Trying to release an object that has already been released to the pool.");
            onRelease?.Invoke(item);
            if (free.Count < maxSize) free.Push(item);
            else onDestroy?.Invoke(item);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public static EventSystem current { get; set; }
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeComponent { }

    /// <summary>
    /// Unity's ClampedFloatParameter also takes a minimum and a maximum and clamps every value into
    /// that range; this stub takes neither and keeps any value as given.
    /// </summary>
    public class ClampedFloatParameter
    {
        public float value;
        public ClampedFloatParameter(float value) => this.value = value;
    }

    public class VolumeProfile
    {
        public List<VolumeComponent> components = new();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.Find(c => c is T) as T;
            return component != null;
        }
    }

    public class Volume : Behaviour
    {
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new(0);
    }

    public class PaniniProjection : VolumeComponent
    {
        public ClampedFloatParameter distance = new(0);
    }
}

namespace TMPro
{
    /// <summary>The text field of a world-space canvas; Return or a press elsewhere ends its edit.</summary>
    public class TMP_InputField : MonoBehaviour
    {
        public class SubmitEvent : UnityEvent<string> { }
        public class SelectionEvent : UnityEvent<string> { }

        internal bool selectAll;
        public string text { get; set; } = "";
        public SubmitEvent onEndEdit { get; } = new();
        public SelectionEvent onDeselect { get; } = new();

        /// <summary>Gives the field the keyboard.</summary>
        public void ActivateInputField() => Engine.SetFocus(this);

        internal void EndEdit()
        {
            try
            {
                onEndEdit.Invoke(text);
                onDeselect.Invoke(text);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}

public enum LeanTweenType { easeInOutQuad, easeInOutCubic, easeInOutSine }

public class LTDescr
{
    internal GameObject moved;
    internal Vector3 fromPosition, toPosition;
    internal float from, to, time, elapsed;
    internal LeanTweenType ease;
    internal Action<float> onUpdate;
    internal Action onComplete;

    public LTDescr setEase(LeanTweenType ease) { this.ease = ease; return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { this.onUpdate = onUpdate; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

    internal float Eased(float t) => ease switch
    {
        LeanTweenType.easeInOutQuad => t < 0.5f ? 2 * t * t : 1 - (2 - 2 * t) * (2 - 2 * t) / 2,
        LeanTweenType.easeInOutCubic => t < 0.5f ? 4 * t * t * t : 1 - (2 - 2 * t) * (2 - 2 * t) * (2 - 2 * t) / 2,
        LeanTweenType.easeInOutSine => (1 - Mathf.Cos(t * Mathf.PI)) / 2,
        _ => t
    };
}

/// <summary>Tweens advance each frame and end exactly on their target before setOnComplete runs.</summary>
public static class LeanTween
{
    internal static readonly List<LTDescr> tweens = new();

    public static LTDescr move(GameObject gameObject, Vector3 to, float time) =>
        Add(new LTDescr { moved = gameObject, fromPosition = gameObject.transform.position, toPosition = to, time = time });

    /// <summary>
    /// The game object is not kept on the tween here, while LeanTween records it as the tween's
    /// owner, so that cancelling by that object stops the tween.
    /// </summary>
    public static LTDescr value(GameObject gameObject, float from, float to, float time) =>
        Add(new LTDescr { from = from, to = to, time = time });

    static LTDescr Add(LTDescr tween)
    {
        tweens.Add(tween);
        return tween;
    }

    /// <summary>
    /// LeanTween advances its tweens every frame by itself; here nothing moves until update is
    /// called.
    /// </summary>
    public static void update()
    {
        foreach (var tween in tweens.ToArray())
        {
            tween.elapsed += Time.deltaTime;
            bool done = tween.elapsed >= tween.time;
            float eased = done ? 1 : tween.Eased(tween.elapsed / tween.time);
            if (tween.moved != null)
                tween.moved.transform.position = done ? tween.toPosition : Vector3.Lerp(tween.fromPosition, tween.toPosition, eased);
            try
            {
                tween.onUpdate?.Invoke(done ? tween.to : tween.from + (tween.to - tween.from) * eased);
                if (!done) continue;
                tweens.Remove(tween);
                tween.onComplete?.Invoke();
            }
            catch (Exception e)
            {
                tweens.Remove(tween);
                Debug.LogException(e);
            }
        }
    }
}
