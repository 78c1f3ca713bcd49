using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace PelvoTia.Evaluations
{
    /// <summary>
    /// Formula over the channels in AllChannels, which are named by their symbols, e.g. "A*x+B".
    /// It knows + - * / ^, brackets, pi and the functions sin, cos, tan, asin, acos, atan, sinh,
    /// cosh, tanh, exp, ln, log (base 10), sqrt, abs and sgn. Symbols are looked up when the
    /// formula is evaluated, so channels may be added or renamed after Formula is set.
    /// </summary>
    public class Parser : WELVAVEX.Components.IParser, IDisposable
    {
        /// <summary>
        /// The parsed formula; the argument gives the value of a symbol.
        /// </summary>
        delegate double Term(Func<string, double> symbolValue);

        static readonly Dictionary<string, Func<double, double>> functions = new Dictionary<string, Func<double, double>>
        {
            { "sin", Math.Sin }, { "cos", Math.Cos }, { "tan", Math.Tan },
            { "asin", Math.Asin }, { "acos", Math.Acos }, { "atan", Math.Atan },
            { "sinh", Math.Sinh }, { "cosh", Math.Cosh }, { "tanh", Math.Tanh },
            { "exp", Math.Exp }, { "ln", Math.Log }, { "log", Math.Log10 },
            { "sqrt", Math.Sqrt }, { "abs", Math.Abs }, { "sgn", x => Math.Sign(x) },
        };

        readonly List<Channel> removedFitParameters = new List<Channel>();
        /// <summary>
        /// Symbols of the formula with their positions, for UsedChannels and ErrorPosition.
        /// </summary>
        readonly List<Tuple<string, int>> symbols = new List<Tuple<string, int>>();
        string formula = "";
        string text;
        int pos;
        int syntaxError = -1;
        Term term;
        StringBuilder mathFormula = new StringBuilder();

        public Parser()
        {
            AllChannels = new Channels();
            Parse("");
        }

        /// <summary>
        /// The channels the formula may name; channel 0 is x for the fits.
        /// </summary>
        public Channels AllChannels { get; private set; }

        public event EventHandler FormulaParsed;

        public string Formula
        {
            get { return formula; }
            set { Parse(value ?? ""); }
        }

        /// <summary>
        /// The formula as shown to the user: symbols in $ $, pi as its value.
        /// </summary>
        public string MathFormula
        {
            get { return mathFormula.ToString(); }
        }

        /// <summary>
        /// Position of the first syntax error or unknown symbol, -1 if there is none.
        /// </summary>
        public int ErrorPosition
        {
            get
            {
                if (syntaxError >= 0)
                    return syntaxError;
                var unknown = symbols.FirstOrDefault(s => Find(s.Item1) == null);
                return unknown == null ? -1 : unknown.Item2;
            }
        }

        /// <summary>
        /// The value with every channel's Value, 0 on an error. Setting it makes the formula that
        /// number.
        /// </summary>
        public double Value
        {
            get { return ErrorPosition < 0 ? term(s => Find(s).Value) : 0.0; }
            set { Formula = value.ToString("R", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// True when only parameters (ConstValue channels) and numbers occur.
        /// </summary>
        public bool IsConstant
        {
            get { return ErrorPosition < 0 && UsedChannels.All(c => c.ConstValue); }
        }

        /// <summary>
        /// The channels the formula names, each once.
        /// </summary>
        public IList<Channel> UsedChannels
        {
            get { return symbols.Select(s => Find(s.Item1)).Where(c => c != null).Distinct().ToList(); }
        }

        /// <summary>
        /// The value in row index: parameters (ConstValue) give their Value, other channels their
        /// value in that row. NaN on an error or a missing value.
        /// </summary>
        public virtual double this[int index]
        {
            get
            {
                if (ErrorPosition >= 0)
                    return double.NaN;
                return term(s =>
                {
                    var channel = Find(s);
                    if (channel.ConstValue)
                        return channel.Value;
                    var value = channel[index];
                    return ChannelValue.Valid(value) ? value.ConvertedValue : double.NaN;
                });
            }
        }

        /// <summary>
        /// A parameter (ConstValue channel) used in the formula is fitted unless it was removed.
        /// </summary>
        public virtual bool IsFitParameter(Channel channel)
        {
            return channel.ConstValue && !removedFitParameters.Contains(channel) && UsedChannels.Contains(channel);
        }

        public virtual void RemoveFitParameter(Channel channel)
        {
            removedFitParameters.Add(channel);
        }

        public void Dispose()
        {
            FormulaParsed = null;
            removedFitParameters.Clear();
            AllChannels.Clear();
        }

        Channel Find(string symbol)
        {
            return AllChannels.FirstOrDefault(c => c.Symbol == symbol);
        }

        void Parse(string value)
        {
            formula = value;
            text = value;
            pos = 0;
            syntaxError = -1;
            symbols.Clear();
            mathFormula.Clear();
            removedFitParameters.Clear();
            term = ParseSum();
            SkipBlanks();
            // Text left over, e.g. "2 3" or a stray ")", is an error as well.
            if (syntaxError < 0 && pos < text.Length)
                syntaxError = pos;
            FormulaParsed?.Invoke(this, EventArgs.Empty);
        }

        void SkipBlanks()
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos]))
                pos++;
        }

        bool Next(char c)
        {
            SkipBlanks();
            if (pos < text.Length && text[pos] == c)
            {
                pos++;
                mathFormula.Append(c);
                return true;
            }
            return false;
        }

        Term Error()
        {
            if (syntaxError < 0)
                syntaxError = Math.Min(pos, text.Length);
            return s => double.NaN;
        }

        Term ParseSum()
        {
            var left = ParseProduct();
            while (true)
            {
                if (Next('+'))
                {
                    Term l = left, r = ParseProduct();
                    left = s => l(s) + r(s);
                }
                else if (Next('-'))
                {
                    Term l = left, r = ParseProduct();
                    left = s => l(s) - r(s);
                }
                else
                    return left;
            }
        }

        Term ParseProduct()
        {
            var left = ParseSigned();
            while (true)
            {
                if (Next('*'))
                {
                    Term l = left, r = ParseSigned();
                    left = s => l(s) * r(s);
                }
                else if (Next('/'))
                {
                    Term l = left, r = ParseSigned();
                    left = s => l(s) / r(s);
                }
                else
                    return left;
            }
        }

        /// <summary>
        /// A sign binds weaker than ^, so -2^2 is -4; the exponent may carry a sign itself.
        /// </summary>
        Term ParseSigned()
        {
            if (Next('-'))
            {
                var operand = ParseSigned();
                return s => -operand(s);
            }
            if (Next('+'))
                return ParseSigned();
            var value = ParsePrimary();
            if (Next('^'))
            {
                var exponent = ParseSigned();
                return s => Math.Pow(value(s), exponent(s));
            }
            return value;
        }

        Term ParsePrimary()
        {
            SkipBlanks();
            if (pos >= text.Length)
                return Error();
            int start = pos;
            if (Next('('))
            {
                var inner = ParseSum();
                return Next(')') ? inner : Error();
            }
            if (char.IsDigit(text[pos]) || text[pos] == '.')
            {
                while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
                    pos++;
                // Exponent, e.g. 1.5E-3.
                if (pos + 1 < text.Length && (text[pos] == 'E' || text[pos] == 'e') && (char.IsDigit(text[pos + 1]) ||
                    (text[pos + 1] == '-' || text[pos + 1] == '+') && pos + 2 < text.Length && char.IsDigit(text[pos + 2])))
                {
                    pos += 2;
                    while (pos < text.Length && char.IsDigit(text[pos]))
                        pos++;
                }
                double number;
                if (!double.TryParse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                {
                    pos = start;
                    return Error();
                }
                mathFormula.Append(text, start, pos - start);
                return s => number;
            }
            if (!char.IsLetter(text[pos]) && text[pos] != '_')
                return Error();
            while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
                pos++;
            string name = text.Substring(start, pos - start);
            Func<double, double> function;
            if (functions.TryGetValue(name, out function))
            {
                mathFormula.Append(name);
                if (!Next('('))
                    return Error();
                var argument = ParseSum();
                return Next(')') ? (s => function(argument(s))) : Error();
            }
            if (name == "pi" || name == "π")
            {
                mathFormula.Append(Math.PI.ToString("G6", CultureInfo.InvariantCulture));
                return s => Math.PI;
            }
            symbols.Add(Tuple.Create(name, start));
            mathFormula.Append('$').Append(name).Append('$');
            return s => s(name);
        }
    }
}
