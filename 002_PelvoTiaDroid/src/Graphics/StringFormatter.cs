using System.Collections.Generic;
using System.Linq;
using Android.Text;
using Android.Text.Style;
using static PelvoTia.StringFormatter;


namespace PelvoTia.Droid.Graphics
{
    /// <summary>
    /// Formats symbol text as the app's StringFormatter describes it: "&amp;a" .. "&amp;z" and "&amp;A" ..
    /// "&amp;Z" are Greek letters, "&amp;&gt;" and "&amp;&lt;" arrows; '^' raises and '_' lowers the following
    /// characters until a script-off character (or '#'); '$' switches italics on and off, as in "$U$ / V".
    /// Function names (sin, cos, ...), the non-italic symbols and, depending on the language, Greek letters
    /// stay upright.
    /// </summary>
    internal static class StringFormatter
    {
        public static ISpanned FormatSymbol(string text, bool italic = true)
        {
            var parts = new List<(string Text, MathScript Script)>();
            text = (text ?? string.Empty).ReplaceAllGreekLetters();
            MathScript script = MathScript.Normal;
            for (int i = 0; i < text.Length;)
            {
                char c = text[i];
                switch (c)
                {
                    case '^': script = MathScript.Up; i++; continue;
                    case '_': script = MathScript.Down; i++; continue;
                    case '#': script = MathScript.Normal; i++; continue;
                    case '$': italic = !italic; i++; continue;
                }
                if (scriptOffChars.Contains(c))
                    script = MathScript.Normal;
                string function = nonItalicFunctions.FirstOrDefault(f => string.CompareOrdinal(text, i, f, 0, f.Length) == 0);
                string run = function ?? c.ToString();
                bool isItalic = italic && function == null && char.IsLetter(c) && !nonItalicSymbols.Contains(c);
                MathScript style = script | (isItalic ? MathScript.Italic : 0);
                if (parts.Count > 0 && parts[parts.Count - 1].Script == style)
                    parts[parts.Count - 1] = (parts[parts.Count - 1].Text + run, style);
                else
                    parts.Add((run, style));
                i += run.Length;
            }

            var result = new SpannableStringBuilder();
            foreach (var (part, style) in parts)
            {
                int start = result.Length();
                result.Append(part);
                if (style.HasFlag(MathScript.Italic))
                    result.SetSpan(new StyleSpan(Android.Graphics.TypefaceStyle.Italic), start, result.Length(), SpanTypes.ExclusiveExclusive);
                if (style.HasFlag(MathScript.Up) || style.HasFlag(MathScript.Down))
                {
                    result.SetSpan(style.HasFlag(MathScript.Up) ? (object)new SuperscriptSpan() : new SubscriptSpan(), start, result.Length(), SpanTypes.ExclusiveExclusive);
                    result.SetSpan(new RelativeSizeSpan(0.7f), start, result.Length(), SpanTypes.ExclusiveExclusive);
                }
            }
            return result;
        }
    }
}
