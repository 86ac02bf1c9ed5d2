// 替身：Unity 的 Dropdown（stand-in for UnityEngine.UI.Dropdown: options, value, caption）
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Options and a chosen value shown in the caption. Show opens the list as Unity does, plainly: a copy of the
    /// template beside it with one toggle item per option (no fade, no blocker); clicking an item sets value and hides
    /// the list.
    /// </summary>
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            [SerializeField] private Sprite m_Image;
            public string text { get => m_Text; set => m_Text = value; }
            public Sprite image { get => m_Image; set => m_Image = value; }
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
        }

        [Serializable]
        public class OptionDataList
        {
            [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
            public List<OptionData> options { get => m_Options; set => m_Options = value; }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        /// <summary>One item of the list; set up on the template's item toggle so that copies keep their own parts.</summary>
        protected internal class DropdownItem : MonoBehaviour
        {
            [SerializeField] private Text m_Text;
            [SerializeField] private Image m_Image;
            [SerializeField] private RectTransform m_RectTransform;
            [SerializeField] private Toggle m_Toggle;
            public Text text { get => m_Text; set => m_Text = value; }
            public Image image { get => m_Image; set => m_Image = value; }
            public RectTransform rectTransform { get => m_RectTransform; set => m_RectTransform = value; }
            public Toggle toggle { get => m_Toggle; set => m_Toggle = value; }
        }

        [SerializeField] private RectTransform m_Template;
        [SerializeField] private Text m_CaptionText;
        [SerializeField] private Image m_CaptionImage;
        [SerializeField] private Text m_ItemText;
        [SerializeField] private Image m_ItemImage;
        [SerializeField] private int m_Value;
        [SerializeField] private OptionDataList m_Options = new OptionDataList();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        [SerializeField] private float m_AlphaFadeSpeed = 0.15f;
        [NonSerialized] private GameObject m_Dropdown;
        [NonSerialized] private bool validTemplate;

        static readonly OptionData s_NoOptionData = new OptionData();

        public RectTransform template { get => m_Template; set { m_Template = value; RefreshShownValue(); } }
        public Text captionText { get => m_CaptionText; set { m_CaptionText = value; RefreshShownValue(); } }
        public List<OptionData> options { get => m_Options.options; set { m_Options.options = value; RefreshShownValue(); } }
        public DropdownEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public int value { get => m_Value; set => Set(value); }
        public void SetValueWithoutNotify(int input) => Set(input, false);

        void Set(int value, bool sendCallback = true)
        {
            if (value == m_Value || options.Count == 0) return;
            m_Value = Mathf.Clamp(value, 0, options.Count - 1);
            RefreshShownValue();
            if (sendCallback) m_OnValueChanged.Invoke(m_Value);
        }

        protected override void Awake()
        {
            base.Awake();
            if (m_CaptionImage) m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            if (m_Template) m_Template.gameObject.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();
            RefreshShownValue();
        }

        public void RefreshShownValue()
        {
            OptionData data = s_NoOptionData;
            if (options.Count > 0) data = options[Mathf.Clamp(m_Value, 0, options.Count - 1)];
            if (m_CaptionText)
                m_CaptionText.text = data != null && data.text != null ? data.text : "";
            if (m_CaptionImage)
            {
                m_CaptionImage.sprite = data?.image;
                m_CaptionImage.enabled = m_CaptionImage.sprite != null;
            }
        }

        public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options)
        {
            foreach (string s in options) this.options.Add(new OptionData(s));
            RefreshShownValue();
        }
        public void AddOptions(List<Sprite> options)
        {
            foreach (Sprite s in options) this.options.Add(new OptionData(s));
            RefreshShownValue();
        }

        /// <summary>Readies the template once: its item toggle gets a DropdownItem, the template its own canvas on top.</summary>
        void SetupTemplate()
        {
            validTemplate = false;
            if (!m_Template)
            {
                Debug.LogError("The dropdown template is not assigned. The template needs to be assigned and must have a child GameObject with a Toggle component serving as the item.", this);
                return;
            }
            GameObject templateGo = m_Template.gameObject;
            templateGo.SetActive(true);
            Toggle itemToggle = m_Template.GetComponentInChildren<Toggle>();
            if (!itemToggle || itemToggle.transform == m_Template || !(itemToggle.transform.parent is RectTransform))
            {
                Debug.LogError("The dropdown template is not valid. The template must have a child GameObject with a Toggle component serving as the item.", m_Template);
                templateGo.SetActive(false);
                return;
            }
            DropdownItem item = itemToggle.gameObject.AddComponent<DropdownItem>();
            item.text = m_ItemText;
            item.image = m_ItemImage;
            item.toggle = itemToggle;
            item.rectTransform = (RectTransform)itemToggle.transform;
            Canvas popupCanvas = templateGo.GetComponent<Canvas>();
            if (popupCanvas == null) popupCanvas = templateGo.AddComponent<Canvas>();
            popupCanvas.overrideSorting = true;
            popupCanvas.sortingOrder = 30000;
            if (templateGo.GetComponent<GraphicRaycaster>() == null) templateGo.AddComponent<GraphicRaycaster>();
            templateGo.SetActive(false);
            validTemplate = true;
        }

        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Dropdown != null) return;
            if (!validTemplate)
            {
                SetupTemplate();
                if (!validTemplate) return;
            }
            m_Template.gameObject.SetActive(true);
            m_Dropdown = Instantiate(m_Template.gameObject, m_Template.parent, false);
            m_Dropdown.name = "Dropdown List";
            m_Dropdown.SetActive(true);
            RectTransform dropdownRectTransform = (RectTransform)m_Dropdown.transform;

            DropdownItem itemTemplate = m_Dropdown.GetComponentInChildren<DropdownItem>();
            RectTransform contentRectTransform = (RectTransform)itemTemplate.rectTransform.parent;
            itemTemplate.rectTransform.gameObject.SetActive(true);
            Rect dropdownContentRect = contentRectTransform.rect;
            Rect itemTemplateRect = itemTemplate.rectTransform.rect;
            Vector2 offsetMin = itemTemplateRect.min - dropdownContentRect.min + (Vector2)itemTemplate.rectTransform.localPosition;
            Vector2 offsetMax = itemTemplateRect.max - dropdownContentRect.max + (Vector2)itemTemplate.rectTransform.localPosition;
            Vector2 itemSize = itemTemplateRect.size;

            var items = new List<DropdownItem>();
            for (int i = 0; i < options.Count; ++i)
            {
                DropdownItem item = Instantiate(itemTemplate, contentRectTransform, false);
                item.gameObject.SetActive(true);
                item.gameObject.name = "Item " + items.Count + (options[i].text != null ? ": " + options[i].text : "");
                if (item.text) item.text.text = options[i].text;
                if (item.image)
                {
                    item.image.sprite = options[i].image;
                    item.image.enabled = item.image.sprite != null;
                }
                items.Add(item);
                item.toggle.isOn = value == i;
                item.toggle.onValueChanged.AddListener(x => OnSelectItem(item.toggle));
            }

            // the content holds the items; a list taller than them shrinks to fit
            Vector2 sizeDelta = contentRectTransform.sizeDelta;
            sizeDelta.y = itemSize.y * items.Count + offsetMin.y - offsetMax.y;
            contentRectTransform.sizeDelta = sizeDelta;
            float extraSpace = dropdownRectTransform.rect.height - contentRectTransform.rect.height;
            if (extraSpace > 0)
                dropdownRectTransform.sizeDelta = new Vector2(dropdownRectTransform.sizeDelta.x, dropdownRectTransform.sizeDelta.y - extraSpace);
            for (int i = 0; i < items.Count; i++)
            {
                RectTransform itemRect = items[i].rectTransform;
                itemRect.anchorMin = new Vector2(itemRect.anchorMin.x, 0);
                itemRect.anchorMax = new Vector2(itemRect.anchorMax.x, 0);
                itemRect.anchoredPosition = new Vector2(itemRect.anchoredPosition.x, offsetMin.y + itemSize.y * (items.Count - 1 - i) + itemSize.y * itemRect.pivot.y);
                itemRect.sizeDelta = new Vector2(itemRect.sizeDelta.x, itemSize.y);
            }
            m_Template.gameObject.SetActive(false);
            itemTemplate.gameObject.SetActive(false);
        }

        /// <summary>An item was clicked: its place under the content (after the hidden item template) is the value.</summary>
        void OnSelectItem(Toggle toggle)
        {
            if (!toggle.isOn) toggle.isOn = true;
            int selectedIndex = toggle.transform.GetSiblingIndex() - 1;
            if (selectedIndex < 0) return;
            value = selectedIndex;
            Hide();
        }

        public void Hide()
        {
            if (m_Dropdown != null) Destroy(m_Dropdown);
            m_Dropdown = null;
            Select();
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();
        public virtual void OnCancel(BaseEventData eventData) => Hide();
    }
}
