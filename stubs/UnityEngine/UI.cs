// A plain stand-in for the Unity engine: UI graphics, pointer events, analytics (printed, not
// sent) and image effects (inert).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class RawImage : Graphic
    {
        public Material material = new Material();
    }

    public class Text : Graphic
    {
        public string text = "";
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }
}

namespace UnityEngine.Analytics
{
    /// Prints each event instead of sending it to the analytics service.
    public static class Analytics
    {
        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData) =>
            Console.WriteLine("analytics: " + customEventName + " " + string.Join(", ", eventData.Select(pair => pair.Key + "=" + pair.Value)));
    }
}

namespace UnityStandardAssets.ImageEffects
{
    /// Inert: only switched on and off.
    public class NoiseAndGrain : UnityEngine.Behaviour
    {
    }

    /// Inert: only switched on and off.
    public class Grayscale : UnityEngine.Behaviour
    {
    }
}
