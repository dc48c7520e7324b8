// Stand-in for UnityEngine.UI, TMPro, EventSystems and the canvas components: they hold their values and raise their events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour { public bool pixelPerfect { get; set; } }
    public class CanvasGroup : Behaviour { public float alpha { get; set; } = 1f; }
    public class Sprite : Object { }
    public class Texture : Object { }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
    public abstract class AbstractEventData { }
    public class BaseEventData : AbstractEventData { }
    public interface IEventSystemHandler { }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick }

    public class EventSystem : UIBehaviour
    {
        static EventSystem assigned;
        public static EventSystem current { get => assigned ? assigned : FindObjectOfType<EventSystem>(); set => assigned = value; }
        public GameObject currentSelectedGameObject { get; private set; }

        // Selecting an object tells its select handlers.
        public void SetSelectedGameObject(GameObject selected)
        {
            currentSelectedGameObject = selected;
            if (selected == null) return;
            // This stub only sends OnSelect to the new object, unlike Unity, which first sends
            // OnDeselect to the previously selected object and does nothing when the same object
            // is selected again.
            foreach (var handler in selected.GetComponents<ISelectHandler>()) handler.OnSelect(new BaseEventData());
        }
    }

    public class EventTrigger : MonoBehaviour
    {
        [Serializable] public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; set; } = new List<Entry>();
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public virtual void SetLayoutDirty() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        string value = "";
        /// <summary>
        /// This stub stores null as given and marks the layout dirty on every set, even when the
        /// text is unchanged; Unity's Text stores an empty string for null and marks itself dirty
        /// only when the text changes.
        /// </summary>
        public virtual string text { get => value; set { this.value = value; SetLayoutDirty(); } }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        string value = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public string text
        {
            get => value;
            set { if (this.value == (value ?? "")) return; this.value = value ?? ""; onValueChanged.Invoke(this.value); }
        }
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        bool on = true;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public bool isOn
        {
            get => on;
            set { if (on == value) return; on = value; onValueChanged.Invoke(on); }
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float current;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        /// <summary>
        /// Changing minValue or maxValue here leaves the current value as it is, unlike Unity's
        /// Slider, which clamps the value into the new range.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        public virtual float value
        {
            get => current;
            set
            {
                var v = Mathf.Clamp(value, minValue, maxValue);
                if (current == v) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Dropdown : Selectable
    {
        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        public class OptionData
        {
            public string text { get; set; }
            public Sprite image { get; set; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }

        int current;
        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public int value
        {
            get => current;
            set
            {
                var v = options.Count == 0 ? 0 : Math.Clamp(value, 0, options.Count - 1);
                if (current == v) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
        public void AddOptions(List<OptionData> options) => this.options.AddRange(options);
        public void ClearOptions() { options.Clear(); current = 0; }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
    }
}

namespace TMPro
{
    public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4 }

    public abstract class TMP_Text : UnityEngine.UI.MaskableGraphic
    {
        string value = "";
        /// <summary>
        /// Setting text here marks nothing dirty, unlike TextMeshPro, which marks vertices and
        /// layout dirty when the text changes.
        /// </summary>
        public virtual string text { get => value; set => this.value = value; }
        public FontStyles fontStyle { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
