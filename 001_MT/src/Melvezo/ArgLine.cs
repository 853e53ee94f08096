/*
 * Splits a command-like line into whitespace-separated arguments, keeps them in an editable list,
 * and joins them back into one line. Parse walks the text once. A token that opens with a double
 * quote runs until whitespace that follows an unescaped closing quote. AddToken then strips the
 * quotes and turns \" back into a plain quote. ToString does the reverse: it quotes any argument
 * that holds whitespace or a quote, so the result can be parsed again. Typed getters and setters
 * convert single entries through StringConv and ToString.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Melvezo
{
    public class ArgLine
    {
        public List<string> Args = new List<string>();

        public ArgLine()
        {
        }

        public ArgLine(string str)
        {
            Parse(str);
        }

        public int Count => Args.Count;

        public bool Parse(string str)
        {
            Args.Clear();

            // pos is the start index of the token being scanned, or -1 while between tokens.
            int pos = -1;
            bool inQuotes = false;
            for (int i = 0; i < str.Length; ++i)
            {
                char c = str[i];
                // Between tokens, whitespace is skipped. The first other character opens a token,
                // and a leading quote switches to quoted mode.
                if (pos < 0)
                {
                    if (char.IsWhiteSpace(c))
                    {
                        continue;
                    }

                    pos = i;
                    inQuotes = c == '\"';
                }
                else
                {
                    if (!char.IsWhiteSpace(c))
                    {
                        continue;
                    }

                    // A quoted token ends only at whitespace right after a closing quote that is
                    // neither the opening quote nor escaped by a backslash. Any other whitespace
                    // belongs to the token. For "a b" c the space after a is kept, and the space
                    // after the closing quote ends the token.
                    if (inQuotes)
                    {
                        if (pos + 1 >= i || i <= 1 ||
                            str[i - 1] != '\"' ||
                            str[i - 2] == '\\')
                        {
                            continue;
                        }
                    }

                    AddToken(str.Substring(pos, i - pos));
                    pos = -1;
                }
            }

            // Flushes a token that runs to the end of the text, including a quoted token that was
            // never closed.
            if (pos >= 0)
            {
                AddToken(str.Substring(pos, str.Length - pos));
            }

            return true;
        }

        /// <summary>
        /// Checks only the upper bound, so a negative index passes.
        /// </summary>
        public bool HasValueInPos(int index) => index < Args.Count;

        /// <summary>
        /// Returns null past the end instead of throwing.
        /// </summary>
        public string GetValue(int index) => index < Args.Count ? Args[index] : null;

        public void Add(string value)
        {
            Args.Add(value);
        }

        public void Insert(int index, string value)
        {
            Args.Insert(index, value);
        }

        public bool Replace(int index, string value)
        {
            if (index >= Args.Count)
            {
                return false;
            }

            Args[index] = value;
            return true;
        }

        /// <summary>
        /// The index goes straight to the list, so an out-of-range index throws. defValue only
        /// covers text that StringConv cannot convert.
        /// </summary>
        public bool GetBool(int index, bool defValue)
            => StringConv.ToBool(Args[index], defValue);

        public void Set(int index, bool value)
            => this[index] = value.ToString();

        public int GetInt(int index, int defValue)
            => StringConv.ToInt(Args[index], defValue);

        public void Set(int index, int value)
            => this[index] = value.ToString();

        public long GetLong(int index, long defValue)
            => StringConv.ToLong(Args[index], defValue);

        public void Set(int index, long value)
            => this[index] = value.ToString();

        public float GetFloat(int index, float defValue)
            => StringConv.ToFloat(Args[index], defValue);

        /// <summary>
        /// Formats with the current culture, not the invariant one.
        /// </summary>
        public void Set(int index, float value)
            => this[index] = value.ToString();

        public double GetDouble(int index, double defValue)
            => StringConv.ToDouble(Args[index], defValue);

        public void Set(int index, double value)
            => this[index] = value.ToString();

        public T GetEnum<T>(int index, T defValue)
            => StringConv.ToEnum(Args[index], defValue, false);

        public void SetEnum<T>(int index, T value)
            => this[index] = value.ToString();

        public override string ToString()
        {
            StringBuilder buf = new StringBuilder();
            for (int i = 0; i < Args.Count; ++i)
            {
                string str = Args[i];
                if (buf.Length > 0)
                {
                    buf.Append(' ');
                }

                // Arguments are trimmed on output, so leading or trailing spaces inside a quoted
                // argument are lost.
                str = str.Trim();
                if (0 <= str.IndexOfAny(SPECIAL_CHARS))
                {
                    // Quotes already inside the argument are escaped first, so the quotes that
                    // DecorateQuote adds are the only unescaped ones.
                    str = str.Replace("\"", "\\\"");
                    str = str.DecorateQuote('\"');
                }

                buf.Append(str);
            }

            return buf.ToString();
        }

        public string this[int index]
        {
            get => Args[index];
            set => Args[index] = value;
        }

        /// <summary>
        /// Undoes ToString's quoting. Only a token that IsQuoted accepts is unwrapped and has \"
        /// turned back into a quote.
        /// </summary>
        private void AddToken(string arg)
        {
            if (arg.IsQuoted('\"'))
            {
                arg = arg.UndecorateQuote('\"');
                arg = arg.Replace("\\\"", "\"");
            }

            Args.Add(arg);
        }

        readonly static char[] SPECIAL_CHARS = { ' ', '\t', '\r', '\n', '\"' };
    }
}
