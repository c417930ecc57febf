// Stand-in for Unity's UI and event system (UnityEngine.UI, UnityEngine.EventSystems): texts,
// images and buttons, and a raycast over the UI objects on screen. A UI object's rectangle on
// screen is its position (in pixels) and its size.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public Vector2 size;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Image : Graphic { }

    public class Button : MonoBehaviour
    {
        public readonly ButtonClickedEvent onClick = new ButtonClickedEvent();

        public class ButtonClickedEvent
        {
            readonly List<Action> m_listeners = new List<Action>();
            public void AddListener(Action call) => m_listeners.Add(call);
            public void Invoke() => m_listeners.ForEach(call => call());
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current => Engine.Collect<EventSystem>().Find(e => true);

        /// <summary>The UI objects on screen whose rectangle holds the pointer's position.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            foreach (UI.Graphic graphic in Engine.Collect<UI.Graphic>())
            {
                Vector3 center = graphic.transform.position;
                if (Math.Abs(eventData.position.x - center.x) <= graphic.size.x / 2 && Math.Abs(eventData.position.y - center.y) <= graphic.size.y / 2)
                    raycastResults.Add(new RaycastResult { gameObject = graphic.gameObject });
            }
        }
    }
}
