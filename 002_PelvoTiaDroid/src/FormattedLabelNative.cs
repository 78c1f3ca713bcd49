using Android.Content;
using Android.Widget;


namespace PelvoTia.Droid
{
    /// <summary>
    /// A text view for symbols and units: its text goes through the symbol formatter (Greek letters, up and
    /// down scripts, italics; letters italic when IsItalic is set).
    /// </summary>
    internal class FormattedLabelNative : TextView
    {
        private string text = string.Empty;
        private bool isItalic;

        public FormattedLabelNative(Context context) : base(context)
        {
        }

        public bool IsItalic
        {
            get => isItalic;
            set
            {
                isItalic = value;
                SetText(text);
            }
        }

        public string FormattedText
        {
            set => SetText(value);
        }

        public void SetText(string text)
        {
            this.text = text ?? string.Empty;
            SetText(Graphics.StringFormatter.FormatSymbol(this.text, isItalic), BufferType.Spannable);
        }
    }
}
