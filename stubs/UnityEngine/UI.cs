/*
 * Stand-in for Unity's uGUI (UnityEngine.UI, UnityEngine.EventSystems.UIBehaviour): the state the game
 * reads and writes, no drawing. Toggle.onValueChanged takes the listeners the scene would have wired
 * (AddListener); they run when isOn changes, and a toggle switched on turns the others of its group off.
 */
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected UIBehaviour() { }
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] Color m_Color = Color.white;

        public Color color { get { return m_Color; } set { m_Color = value; } }
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        /// <summary>
        /// Empty in this stub; Unity's Graphic marks its layout, vertices and material for rebuild
        /// here.
        /// </summary>
        public virtual void SetAllDirty() { }
    }

    public class Text : Graphic
    {
        [SerializeField] string m_Text = "";
        public int fontSize = 14;

        public virtual string text { get { return m_Text; } set { m_Text = value == null ? "" : value; } }

        // No font here: half the font size per character.
        public float preferredWidth { get { return m_Text.Length * fontSize * 0.5f; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;

        public void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = sprite.rect.size; }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Image image;
    }

    public class Button : Selectable
    {
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent
        {
            [SerializeField] Action<bool> calls;
            public void AddListener(Action<bool> call) { calls += call; }
            public void Invoke(bool value) { if (calls != null) calls(value); }
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] bool m_IsOn;
        [SerializeField] ToggleGroup m_Group;

        internal bool isActive { get { return m_Enabled && gameObject.activeInHierarchy; } }

        public ToggleGroup group
        {
            get { return m_Group; }
            set { m_Group = value; if (value != null && m_IsOn && isActive) value.NotifyToggleOn(this); }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                // This stub has no allowSwitchOff, so switching off the only toggle that is on in
                // a group always succeeds. Unity keeps that toggle on when its group does not
                // allow switching off.
                if (value && m_Group != null && isActive) m_Group.NotifyToggleOn(this);
                onValueChanged.Invoke(value);
            }
        }
    }

    // Its members are the active, enabled toggles whose group it is.
    public class ToggleGroup : UIBehaviour
    {
        List<Toggle> Members()
        {
            List<Toggle> list = new List<Toggle>();
            foreach (Component c in Rt.Live())
            {
                Toggle t = c as Toggle;
                if (t != null && t.isActive && t.group == this) list.Add(t);
            }
            return list;
        }

        public void NotifyToggleOn(Toggle toggle)
        {
            foreach (Toggle t in Members()) if (t != toggle) t.isOn = false;
        }

        // A list, because SettingPopup counts and indexes it.
        public IEnumerable<Toggle> ActiveToggles() { return Members().FindAll(delegate(Toggle t) { return t.isOn; }); }
    }

    public class InputField : Selectable
    {
        public string text = "";
    }

    public class ScrollRect : UIBehaviour
    {
        public Vector2 normalizedPosition;
    }

    public class GridLayoutGroup : UIBehaviour
    {
        public Vector2 cellSize = new Vector2(100f, 100f);
        public Vector2 spacing;
        public int constraintCount = 2;
    }
}
