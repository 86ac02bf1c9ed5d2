// 替身：Unity 的 InputField（stand-in for UnityEngine.UI.InputField: text editing from Input.inputString while focused）
using System;
using System.Text;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Text with onValueChanged/onSubmit/onEndEdit. A click or selection focuses it; while focused and selected,
    /// typed characters (Input.inputString: '\b' deletes, '\n' submits a single-line field), Escape cancels.
    /// Focusing selects all text, as Unity does, so typing replaces it.
    /// </summary>
    public class InputField : Selectable, IUpdateSelectedHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public enum InputType { Standard, AutoCorrect, Password }
        public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
        public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class EndEditEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected Text m_TextComponent;
        [SerializeField] protected Graphic m_Placeholder;
        [SerializeField] private ContentType m_ContentType = ContentType.Standard;
        [SerializeField] private InputType m_InputType = InputType.Standard;
        [SerializeField] private char m_AsteriskChar = '*';
        [SerializeField] private LineType m_LineType = LineType.SingleLine;
        [SerializeField] private bool m_HideMobileInput;
        [SerializeField] private CharacterValidation m_CharacterValidation = CharacterValidation.None;
        [SerializeField] private int m_CharacterLimit;
        [SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
        [SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        [SerializeField] private Color m_CaretColor = new Color(50f / 255f, 50f / 255f, 50f / 255f, 1f);
        [SerializeField] private bool m_CustomCaretColor;
        [SerializeField] private Color m_SelectionColor = new Color(168f / 255f, 206f / 255f, 255f / 255f, 192f / 255f);
        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] private float m_CaretBlinkRate = 0.85f;
        [SerializeField] private int m_CaretWidth = 1;
        [SerializeField] private bool m_ReadOnly;
        [SerializeField] private bool m_ShouldActivateOnSelect = true;

        [NonSerialized] private OnValidateInput m_OnValidateInput;
        [NonSerialized] private bool m_AllowInput;
        [NonSerialized] private bool m_WasCanceled;
        [NonSerialized] private string m_OriginalText = "";
        [NonSerialized] private int m_CaretPosition, m_AnchorPosition;

        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public Graphic placeholder { get => m_Placeholder; set { m_Placeholder = value; UpdateLabel(); } }
        public ContentType contentType { get => m_ContentType; set { m_ContentType = value; EnforceContentType(); } }
        public InputType inputType { get => m_InputType; set { m_InputType = value; SetToCustom(); } }
        public bool multiLine => m_LineType != LineType.SingleLine;
        public bool isFocused => m_AllowInput;
        public SubmitEvent onSubmit { get => m_OnSubmit; set => m_OnSubmit = value; }
        public SubmitEvent onEndEdit { get => m_OnEndEdit; set => m_OnEndEdit = value; }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        [Obsolete("onValueChange has been renamed to onValueChanged")]
        public OnChangeEvent onValueChange { get => onValueChanged; set => onValueChanged = value; }

        int ClampPos(int p) => Math.Max(0, Math.Min(p, m_Text.Length));

        public string text { get => m_Text; set => SetText(value, true); }

        void SetText(string value, bool sendCallback)
        {
            if (m_Text == value) return;
            value ??= "";
            value = value.Replace("\0", string.Empty);
            if (m_LineType == LineType.SingleLine) value = value.Replace("\n", "").Replace("\t", "");
            if (m_OnValidateInput != null || m_CharacterValidation != CharacterValidation.None)
            {
                var sb = new StringBuilder();
                foreach (char c in value)
                {
                    char v = m_OnValidateInput != null ? m_OnValidateInput(sb.ToString(), sb.Length, c) : Validate(sb.ToString(), sb.Length, c);
                    if (v != 0) sb.Append(v);
                }
                value = sb.ToString();
            }
            if (m_CharacterLimit > 0 && value.Length > m_CharacterLimit) value = value.Substring(0, m_CharacterLimit);
            m_Text = value;
            m_CaretPosition = ClampPos(m_CaretPosition);
            m_AnchorPosition = ClampPos(m_AnchorPosition);
            if (sendCallback) m_OnValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_Text == null) m_Text = string.Empty;
            UpdateLabel();
        }

        protected override void OnDisable()
        {
            DeactivateInputField();
            base.OnDisable();
        }

        // ---- focus ----
        public void ActivateInputField()
        {
            // Focus takes effect at once here, and no text component is needed. Unity needs a text
            // component with a font, and it defers activation to its next update, so isFocused
            // stays false until then.
            if (!IsActive() || !IsInteractable() || m_AllowInput) return;
            m_AllowInput = true;
            m_OriginalText = m_Text;
            m_WasCanceled = false;
            m_AnchorPosition = 0;               // focus selects all
            m_CaretPosition = m_Text.Length;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject && !EventSystem.current.alreadySelecting)
                EventSystem.current.SetSelectedGameObject(gameObject);
            UpdateLabel();
        }

        public void DeactivateInputField()
        {
            if (!m_AllowInput) return;
            m_AllowInput = false;
            if (IsInteractable() && m_WasCanceled) SetText(m_OriginalText, true);
            m_CaretPosition = m_AnchorPosition = 0;
            m_OnEndEdit.Invoke(m_Text);
            UpdateLabel();
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            if (m_ShouldActivateOnSelect) ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            base.OnDeselect(eventData);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            // This stub focuses at once, while Unity only schedules activation for its next
            // update.
            if (!isFocused) ActivateInputField();
        }

        /// <summary>
        /// These are empty in this stub, so dragging selects nothing. In Unity, dragging moves the
        /// caret and extends the selection.
        /// </summary>
        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }

        // ---- typing ----
        public virtual void OnUpdateSelected(BaseEventData eventData)
        {
            if (!isFocused) return;
            if (Input.GetKeyDown(KeyCode.Escape)) { m_WasCanceled = true; DeactivateInputField(); eventData.Use(); return; }
            // Only typed characters, backspace, Enter and Escape are handled here. Unity also
            // handles arrow keys, Home/End, Delete, and the copy, cut, paste and select-all
            // shortcuts.
            foreach (char c in Input.inputString)
            {
                if (c == '\n' || c == '\r')
                {
                    if (m_LineType != LineType.MultiLineNewline)
                    {
                        m_OnSubmit.Invoke(m_Text);
                        DeactivateInputField();
                        break;
                    }
                }
                if (m_ReadOnly) continue;
                if (c == '\b') { Backspace(); continue; }
                Append(c);
            }
            eventData.Use();
        }

        void DeleteSelection()
        {
            int a = Math.Min(m_AnchorPosition, m_CaretPosition), b = Math.Max(m_AnchorPosition, m_CaretPosition);
            if (a == b) return;
            m_Text = m_Text.Remove(a, b - a);
            m_CaretPosition = m_AnchorPosition = a;
        }

        void Backspace()
        {
            if (m_AnchorPosition != m_CaretPosition) DeleteSelection();
            else if (m_CaretPosition > 0)
            {
                m_Text = m_Text.Remove(m_CaretPosition - 1, 1);
                m_CaretPosition = m_AnchorPosition = m_CaretPosition - 1;
            }
            else return;
            m_OnValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        protected virtual void Append(char input)
        {
            if (m_ReadOnly || !char.IsLetterOrDigit(input) && !char.IsPunctuation(input) && !char.IsSymbol(input) && input != ' ' && !(input == '\n' && multiLine) && input != '\t')
                return;
            int insertAt = Math.Min(m_AnchorPosition, m_CaretPosition);
            string without = m_AnchorPosition != m_CaretPosition
                ? m_Text.Remove(insertAt, Math.Abs(m_AnchorPosition - m_CaretPosition)) : m_Text;
            char v = m_OnValidateInput != null ? m_OnValidateInput(without, insertAt, input) : m_CharacterValidation != CharacterValidation.None ? Validate(without, insertAt, input) : input;
            if (v == 0) return;
            if (m_CharacterLimit > 0 && without.Length >= m_CharacterLimit) return;
            DeleteSelection();
            m_Text = m_Text.Insert(m_CaretPosition, v.ToString());
            m_CaretPosition = m_AnchorPosition = m_CaretPosition + 1;
            m_OnValueChanged.Invoke(m_Text);
            UpdateLabel();
        }

        protected char Validate(string text, int pos, char ch)
        {
            switch (m_CharacterValidation)
            {
                case CharacterValidation.Integer:
                case CharacterValidation.Decimal:
                    if (ch == '-' && pos == 0 && !text.StartsWith("-")) return ch;
                    if (ch >= '0' && ch <= '9' && !(pos == 0 && text.StartsWith("-"))) return ch;
                    if (m_CharacterValidation == CharacterValidation.Decimal && (ch == '.' || ch == ',') && !text.Contains(".") && !text.Contains(",")) return ch;
                    return (char)0;
                case CharacterValidation.Alphanumeric:
                    return char.IsLetterOrDigit(ch) && ch < 128 ? ch : (char)0;
                case CharacterValidation.Name:
                    if (char.IsLetter(ch)) return pos == 0 || text[pos - 1] == ' ' ? char.ToUpper(ch) : char.ToLower(ch);
                    if ((ch == ' ' || ch == '\'') && pos > 0 && text[pos - 1] != ' ' && text[pos - 1] != '\'') return ch;
                    return (char)0;
                case CharacterValidation.EmailAddress:
                    if (char.IsLetterOrDigit(ch) && ch < 128) return ch;
                    if (ch == '@' && text.IndexOf('@') == -1) return ch;
                    if ("!#$%&'*+-/=?^_`{|}~".IndexOf(ch) != -1) return ch;
                    if (ch == '.' && pos > 0 && text[pos - 1] != '.') return ch;
                    return (char)0;
                default:
                    return ch;
            }
        }

        // ---- content type ----
        void EnforceContentType()
        {
            switch (m_ContentType)
            {
                case ContentType.Standard: m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.Autocorrected: m_InputType = InputType.AutoCorrect; m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.IntegerNumber: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Integer; break;
                case ContentType.DecimalNumber: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Decimal; break;
                case ContentType.Alphanumeric: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Alphanumeric; break;
                case ContentType.Name: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.Name; break;
                case ContentType.EmailAddress: m_LineType = LineType.SingleLine; m_InputType = InputType.Standard; m_CharacterValidation = CharacterValidation.EmailAddress; break;
                case ContentType.Password: m_LineType = LineType.SingleLine; m_InputType = InputType.Password; m_CharacterValidation = CharacterValidation.None; break;
                case ContentType.Pin: m_LineType = LineType.SingleLine; m_InputType = InputType.Password; m_CharacterValidation = CharacterValidation.Integer; break;
            }
            UpdateLabel();
        }

        void SetToCustomIfContentTypeIsNot(params ContentType[] allowed)
        {
            if (m_ContentType == ContentType.Custom) return;
            if (Array.IndexOf(allowed, m_ContentType) < 0) m_ContentType = ContentType.Custom;
        }

        void SetToCustom() { if (m_ContentType != ContentType.Custom) m_ContentType = ContentType.Custom; UpdateLabel(); }

        /// <summary>The shown text: the field's text (asterisks for passwords); the placeholder shows while it is empty.</summary>
        protected void UpdateLabel()
        {
            // Only the label text and the placeholder are updated. Unlike Unity, this stub draws
            // no caret or selection highlight, so the caret color, selection color, blink rate and
            // caret width are never used.
            if (m_TextComponent != null)
                m_TextComponent.text = m_InputType == InputType.Password ? new string(m_AsteriskChar, m_Text.Length) : m_Text;
            if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
        }
    }
}
