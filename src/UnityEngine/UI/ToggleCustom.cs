/*
 * A Toggle that belongs to a ToggleGroupCustom. Setting group (or enabling the toggle) registers it
 * with the group, disabling unregisters it. Switching on stores the value first and then notifies
 * the group, which may switch it back off; switching off is refused while it is the only one on
 * and the group does not allow switching off. Every change is reported to onValueChanged.
 */
namespace UnityEngine.UI
{
    public class ToggleCustom : Selectable
    {
        public Toggle.ToggleEvent onValueChanged = new Toggle.ToggleEvent();

        [SerializeField]
        private bool m_IsOn;

        [SerializeField]
        private ToggleGroupCustom m_Group;

        public ToggleGroupCustom group
        {
            set { SetToggleGroup(value, true); }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn == value)
                    return;

                m_IsOn = value;
                if (m_Group != null && IsActive())
                {
                    if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                    {
                        m_IsOn = true;
                        m_Group.NotifyToggleOn(this);
                    }
                }

                onValueChanged.Invoke(m_IsOn);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            SetToggleGroup(m_Group, false);
        }

        void OnDisable()
        {
            SetToggleGroup(null, false);
        }

        bool IsActive()
        {
            return enabled && gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Leaves the old group and joins the new one; a toggle that is already on reports itself
        /// to a group it newly joins.
        /// </summary>
        private void SetToggleGroup(ToggleGroupCustom newGroup, bool setMemberValue)
        {
            ToggleGroupCustom oldGroup = m_Group;

            if (m_Group != null)
                m_Group.UnregisterToggle(this);

            if (setMemberValue)
                m_Group = newGroup;

            if (newGroup != null && IsActive())
                newGroup.RegisterToggle(this);

            if (newGroup != null && newGroup != oldGroup && m_IsOn && IsActive())
                newGroup.NotifyToggleOn(this);
        }
    }
}
