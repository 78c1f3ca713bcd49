/*
 * Formats quantity labels. ReplaceAllGreekLetters turns an ampersand followed by a letter into a
 * Greek letter or arrow, and RemoveScriptChars strips the script switch characters. The static
 * constructor fills nonItalicSymbols with fixed operators and brackets, then adds Greek letters
 * according to the language of the first culture reported by the ILocalize service.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Xamarin.Forms;

namespace PelvoTia
{
	internal static class StringFormatter {

		/// <summary>
		/// Each value is a distinct bit, so values can be OR-ed together.
		/// </summary>
		public enum MathScript {
			Normal = 1,
			Italic = 2,
			Up = 4,
			Down = 8
		}

		/// <summary>
		/// Both Greek tables hold 26 entries, one per Latin letter, because ReplaceAllGreekLetters
		/// indexes them by alphabet position.
		/// </summary>
		internal static char[] LowerGreekLetters = new char[] { 'α', 'β', 'χ', 'δ', 'ε', 'ϕ', 'γ', 'η', 'ι', 'φ', 'κ', 'λ', 'μ', 'ν', 'ο', 'π', 'θ', 'ρ', 'σ', 'τ', 'υ' ,'ϖ', 'ω', 'ξ', 'ψ', 'ζ' };
		internal static string [] nonItalicFunctions = new string[] { "sin", "cos", "tan", "log", "ln", "exp", "FFT" };
        internal static List<char> nonItalicSymbols;
		internal static char[] scriptOffChars = new char[]{' ','+','-','*','/','<','>','±',';','\''};
		static char[] scriptSwitchChars = new char[]{'^','_','$','#'};
		internal static char[] UpperGreekLetters = new char[]{'Α', 'Β', 'Χ', 'Δ', 'Ε', 'Φ', 'Γ', 'Η', 'Ι', 'ϑ', 'Κ', 'Λ', 'Μ', 'Ν', 'Ο', 'Π', 'Θ', 'Ρ', 'Σ', 'Τ', 'Υ', 'ς', 'Ω', 'Ξ', 'Ψ', 'Ζ' };

        static StringFormatter() {
			nonItalicSymbols = new List<char>();
			nonItalicSymbols.Add('|');
            nonItalicSymbols.Add('\'');
            nonItalicSymbols.Add('+');
            nonItalicSymbols.Add('-');
            nonItalicSymbols.Add('±');
            nonItalicSymbols.Add('*');
            nonItalicSymbols.Add('/');
            nonItalicSymbols.Add('>');
            nonItalicSymbols.Add('<');
            nonItalicSymbols.Add('=');
            nonItalicSymbols.Add('(');
            nonItalicSymbols.Add(')');
            nonItalicSymbols.Add('[');
            nonItalicSymbols.Add(']');
            nonItalicSymbols.Add('{');
            nonItalicSymbols.Add('}');

			var culture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();
			var ietfLanguageTag = culture[0].TwoLetterISOLanguageName;

			// English adds only capital Greek letters, French and Russian add both cases, and any
			// other language leaves Greek letters out of nonItalicSymbols.
			switch (ietfLanguageTag) {
			// The first culture's language decides; "en-US" counts as "en".
			case "en":
				nonItalicSymbols.AddRange(UpperGreekLetters);
				break;
			case "fr":
			case "ru":
				nonItalicSymbols.AddRange(UpperGreekLetters);
				nonItalicSymbols.AddRange(LowerGreekLetters);
				break;
			default:
				break;
			}
        }

		public static string ReplaceAllGreekLetters(this string text) {

			// Null or empty input is returned unchanged.
			if (!string.IsNullOrEmpty(text)) {
				for (int i = 0; i < LowerGreekLetters.Length; i++) {
					// 97 is 'a', so index i matches the code '&' plus the i-th lowercase letter,
					// for example "&c" becomes χ.
					text = text.Replace("&" + (char)(i + 97), LowerGreekLetters[i].ToString());
				}
				for (int i = 0; i < UpperGreekLetters.Length; i++) {
					// 65 is 'A', so "&D" becomes Δ.
					text = text.Replace("&" + (char)(i + 65), UpperGreekLetters[i].ToString());
				}
				// "&>" and "&<" have no letter code and become right and left arrows.
				text = text.Replace ("&>", "→").Replace ("&<", "←");
			}
			return text;
		}

		public static string RemoveScriptChars(this string text) {
			if (!string.IsNullOrEmpty(text)) {
				string toReplaceWith = string.Empty;
				// Escaping keeps '^' and '$' literal inside the character class, so "x^2_a"
				// becomes "x2a".
				string pattern = Regex.Escape(new string (scriptSwitchChars));
				text = Regex.Replace(text, "[" + pattern + "]", toReplaceWith);
			}
			return text;
		}
    }
}
