// Unity motorunun yerine geçen stand-in'in parçası: uGUI (tuval, RectTransform, UnityEngine.UI, olaylar); hiçbir şey çizilmez.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay }
    public enum TextAnchor { MiddleCenter = 4 }
    public enum FontStyle { Bold = 1 }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
    }

    public class Font : Object { }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> dinleyiciler = new List<UnityAction>();
        public void AddListener(UnityAction call) => dinleyiciler.Add(call);
        // Kopya üzerinde: dinleyici yeni dinleyici ekleyebilir.
        public void Invoke() { foreach (var d in dinleyiciler.ToArray()) d(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> dinleyiciler = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => dinleyiciler.Add(call);
        public void Invoke(T0 arg0) { foreach (var d in dinleyiciler.ToArray()) d(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ScaleWithScreenSize = 1 }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public float matchWidthOrHeight { get; set; }
    }

    public class GraphicRaycaster : MonoBehaviour { }

    public abstract class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
    }

    public class Image : Graphic { }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public class Text : Graphic
    {
        /// <summary>
        /// A null text stays null in this stub, while Unity's Text stores an empty string instead.
        /// </summary>
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool supportRichText { get; set; } = true;
    }

    public class Selectable : MonoBehaviour
    {
        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
        public Text textComponent { get; set; }
        // Odak: alan seçilince (tıklanınca) yazı alır.
        public bool isFocused { get; private set; }
        /// <summary>
        /// In this stub focus is set at once, and nothing here ever clears it; Unity's InputField
        /// only takes focus on a later update.
        /// </summary>
        public void ActivateInputField() => isFocused = true;
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public RectTransform fillRect { get; set; }
        public RectTransform handleRect { get; set; }
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        float deger;
        // Unity'deki gibi: sınırlara kırpılır, yalnız değişince onValueChanged çalışır.
        public float value
        {
            get => deger;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == deger) return;
                deger = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
