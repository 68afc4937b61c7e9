// Stand-in for the engine's UnityEvent (UnityEngine.Events) and event system types (UnityEngine.EventSystems).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    // Runtime listeners only: not serialized, so clones start without them.
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] private List<UnityAction> m_calls;
        private List<UnityAction> Calls => m_calls ??= new List<UnityAction>();

        public void AddListener(UnityAction call) => Calls.Add(call);
        public void RemoveListener(UnityAction call) => Calls.RemoveAll(c => c.Equals(call));
        public void RemoveAllListeners() => Calls.Clear();
        public void Invoke() { foreach (var c in Calls.ToArray()) c(); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public int pixelDragThreshold = 10;
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        /// <summary>
        /// Only pointerId is carried here; Unity's PointerEventData also holds position, button,
        /// delta and more.
        /// </summary>
        public int pointerId;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
}
