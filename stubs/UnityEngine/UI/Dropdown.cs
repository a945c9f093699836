// Stand-in for Unity's UnityEngine.UI.Dropdown: a list of options (text, image) and the chosen index; onValueChanged
// fires when the chosen index changes. Its option list is not built as objects: a click opens it (Show), the host
// picks an option through UIInput.Choose, which sets the value and closes it (Hide).
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Dropdown : Selectable, IPointerClickHandler
    {
        [System.Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;

            public OptionData()
            {
            }

            public string text
            {
                get { return m_Text; }
                set { m_Text = value; }
            }

            public Sprite image
            {
                get { return m_Image; }
                set { m_Image = value; }
            }
        }

        [System.Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        private bool m_Shown;

        public List<OptionData> options
        {
            get { return m_Options; }
            set { m_Options = value ?? new List<OptionData>(); }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        // The chosen index; setting it is ignored while there are no options or when it does not change.
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        // Whether the option list is open.
        internal bool isShown
        {
            get { return m_Shown; }
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
        }

        // Keeps the chosen index (as the game's Unity version does: the game re-adds all options after each
        // ClearOptions and chooses an index while it adds them).
        public void ClearOptions()
        {
            m_Options.Clear();
        }

        internal void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Shown) return;
            m_Shown = true;
        }

        public void Hide()
        {
            m_Shown = false;
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            Show();
        }

        // The player picked an item of the open list.
        internal void OnSelectItem(int index)
        {
            value = index;
            Hide();
        }

        protected override void OnDisable()
        {
            Hide();
            base.OnDisable();
        }
    }
}
