// 替身：Unity 的 Dropdown（stand-in for UnityEngine.UI.Dropdown: options, value, caption, the list of options）
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Options and a chosen value shown in the caption. Show opens a list copied from the template with one item
    /// (a copy of the template's toggle) per option; clicking an item sets value and Hide removes the list.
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

        [SerializeField] private RectTransform m_Template;
        [SerializeField] private Text m_CaptionText;
        [SerializeField] private Image m_CaptionImage;
        [SerializeField] private Text m_ItemText;
        [SerializeField] private Image m_ItemImage;
        [SerializeField] private int m_Value;
        [SerializeField] private OptionDataList m_Options = new OptionDataList();
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();
        [SerializeField] private float m_AlphaFadeSpeed = 0.15f;
        [NonSerialized] private GameObject m_List;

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

        /// <summary>
        /// Unlike Unity, which puts a blocker behind the open list, a click outside the list does
        /// not close it here. The list is not faded in either, since m_AlphaFadeSpeed is never
        /// read. Option images are not placed on the items (m_ItemImage is ignored); only each
        /// item's text is filled in.
        /// </summary>
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Template == null || m_List != null) return;
            Toggle model = m_Template.GetComponentInChildren<Toggle>(true);
            if (model == null) return;
            // 选项文字在每个项里的相对路径，与 m_ItemText 在模板项里的一样
            string textPath = null;
            if (m_ItemText) for (Transform t = m_ItemText.transform; t != null && t != model.transform; t = t.parent) textPath = textPath == null ? t.name : t.name + "/" + textPath;

            m_List = Instantiate(m_Template.gameObject, m_Template.parent, false);
            m_List.name = "Dropdown List";
            Canvas onTop = m_List.AddComponent<Canvas>();   // 列表画在最上面，射线先打到它
            onTop.overrideSorting = true;
            onTop.sortingOrder = 30000;
            m_List.AddComponent<GraphicRaycaster>();
            Toggle itemModel = m_List.GetComponentInChildren<Toggle>(true);
            float height = ((RectTransform)itemModel.transform).rect.height;
            for (int i = 0; i < options.Count; i++)
            {
                int index = i;
                Toggle item = Instantiate(itemModel, itemModel.transform.parent, false);
                item.name = "Item " + i + ": " + options[i].text;
                Text text = textPath != null ? item.transform.Find(textPath)?.GetComponent<Text>() : null;
                if (text != null) text.text = options[i].text;
                item.isOn = i == m_Value;
                item.onValueChanged.AddListener(_ => { value = index; Hide(); });
                RectTransform rt = (RectTransform)item.transform;
                rt.anchorMin = new Vector2(rt.anchorMin.x, 1);
                rt.anchorMax = new Vector2(rt.anchorMax.x, 1);
                rt.sizeDelta = new Vector2(rt.sizeDelta.x, height);
                rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, -height * (i + 1 - rt.pivot.y));
                item.gameObject.SetActive(true);
            }
            itemModel.gameObject.SetActive(false);
            m_List.SetActive(true);
        }

        /// <summary>
        /// Unity fades the list out before destroying it; this stub destroys it at once.
        /// </summary>
        public void Hide()
        {
            if (m_List != null) Destroy(m_List);
            m_List = null;
        }

        public virtual void OnPointerClick(PointerEventData eventData) => Show();
        public virtual void OnSubmit(BaseEventData eventData) => Show();
        public virtual void OnCancel(BaseEventData eventData) => Hide();
    }
}
