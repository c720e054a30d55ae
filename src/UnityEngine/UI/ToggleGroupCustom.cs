/*
 * Manages a group of ToggleCustom controls that register and unregister themselves. When a member
 * reports it was switched on, the group enforces either single selection or capped multiple
 * selection. NotifyToggleOn accepts only registered members, and the query and reset methods work
 * over the same registered list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [AddComponentMenu("UI/Toggle Group Custom", 36)]
    public class ToggleGroupCustom : UIBehaviour
    {
        [SerializeField]
        private bool m_AllowSwitchOff;

        public bool allowSwitchOff
        {
            get
            {
                return this.m_AllowSwitchOff;
            }
            set
            {
                this.m_AllowSwitchOff = value;
            }
        }

        [SerializeField]
        public bool allowMultipleSelection = false;
        [SerializeField]
        public int MultipleSelectionLimit = 0;

        private List<ToggleCustom> m_Toggles = new List<ToggleCustom>();

        protected ToggleGroupCustom()
        {
        }

        private void ValidateToggleIsInGroup(ToggleCustom toggle)
        {
            // Throws ArgumentException for a null or unregistered toggle, so NotifyToggleOn fails
            // before changing any state.
            if (toggle == null || !this.m_Toggles.Contains(toggle))
                throw new ArgumentException(string.Format("Toggle {0} is not part of ToggleGroup {1}", toggle, this));
        }

        public void NotifyToggleOn(ToggleCustom toggle)
        {
            this.ValidateToggleIsInGroup(toggle);

            if (allowMultipleSelection)
            {
                if (MultipleSelectionLimit > 0)
                {
                    // If the reporting toggle is already on, it is counted. With a limit of 2 and
                    // two others on, the count is 3, so the new toggle is switched back off.
                    var count = ActiveToggles().Count();
                    if (count > MultipleSelectionLimit)
                        toggle.isOn = false;
                }
                return;
            }

            // disable all toggles in the group
            for (int index = 0; index < this.m_Toggles.Count; ++index)
            {
                if (this.m_Toggles[index] != toggle)
                    this.m_Toggles[index].isOn = false;
            }
        }

        public void UnregisterToggle(ToggleCustom toggle)
        {
            if (this.m_Toggles.Contains(toggle))
                this.m_Toggles.Remove(toggle);
        }

        public void RegisterToggle(ToggleCustom toggle)
        {
            if (this.m_Toggles.Contains(toggle))
                return;
            this.m_Toggles.Add(toggle);
        }

        public bool AnyTogglesOn()
        {
            return this.m_Toggles.Find(x => x.isOn) != null;
        }

        public IEnumerable<ToggleCustom> ActiveToggles()
        {
            // FindAll builds a new list, so the result is a snapshot that later isOn changes do
            // not alter.
            return this.m_Toggles.FindAll(r => r.isOn);
        }

        public void SetAllTogglesOff()
        {
            // The flag is saved, forced to true while every toggle is switched off, then restored,
            // so allowSwitchOff reads true during those isOn changes.
            bool allowSwitchOff = this.m_AllowSwitchOff;
            this.m_AllowSwitchOff = true;
            for (int index = 0; index < this.m_Toggles.Count; ++index)
                this.m_Toggles[index].isOn = false;
            this.m_AllowSwitchOff = allowSwitchOff;
        }
    }
}
