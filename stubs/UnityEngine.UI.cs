// Stand-in for uGUI (UnityEngine.UI): the components hold their state and raise their events; the
// player's "click" command presses Buttons and Toggles, and "show" prints what they display.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;
        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual void SetNativeSize() { }
        public RectTransform rectTransform => (RectTransform)transform;
    }
    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
        public override void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height); }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
        public override void SetNativeSize() { if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width, texture.height); }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text { get => m_Text; set => m_Text = value ?? ""; }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] bool m_Interactable = true;
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        /// <summary>What a touch on the button does: raises onClick when active and interactable.</summary>
        public void Press() { if (isActiveAndEnabled && interactable) m_OnClick.Invoke(); }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;
    }

    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField] bool m_IsOn;
        public ToggleGroup group;
        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                if (value) NotifyGroup();
                onValueChanged.Invoke(value);
            }
        }
        bool m_registered;
        void OnEnable() { m_registered = true; if (m_IsOn) NotifyGroup(); }
        void OnDisable() => m_registered = false;
        /// <summary>As in uGUI, a toggle that is on turns off the others of its group that are enabled,
        /// while it and its group are enabled; it does so again as it becomes enabled itself.</summary>
        void NotifyGroup()
        {
            if (group == null || !group.isActiveAndEnabled || !m_registered) return;
            foreach (var t in group.transform.root.GetComponentsInChildren<Toggle>(true))
                if (t != this && t.group == group && t.m_registered && t.m_IsOn) { t.m_IsOn = false; t.onValueChanged.Invoke(false); }
        }
        /// <summary>What a touch on the toggle does: a grouped toggle that is on stays on, and says so
        /// again.</summary>
        public void Press()
        {
            if (!isActiveAndEnabled || !interactable) return;
            if (group != null && m_IsOn && !group.allowSwitchOff) { onValueChanged.Invoke(true); return; }
            isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_Value;
        public float minValue = 0f, maxValue = 1f;
        public bool wholeNumbers;
        public RectTransform fillRect;
        public SliderEvent onValueChanged = new SliderEvent();
        public float value
        {
            get => m_Value;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers) v = Mathf.Round(v);
                if (v == m_Value) return;
                m_Value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public bool horizontal = true, vertical = true;
        public float horizontalNormalizedPosition, verticalNormalizedPosition;
    }

    public class GraphicRaycaster : UIBehaviour { }
}
