/*
 * Converts between JSON text and plain .NET objects, and re-indents JSON text. Parse creates a
 * Reader, which moves one cursor forward through the text; ReadValue looks at the next character
 * and hands off to the object, array, string, literal or number reader, and these call ReadValue
 * again for nested values. The strict flag decides whether trailing commas and raw control
 * characters in strings are allowed. Serialize recurses through Write, which replaces a node with
 * its data, picks a JSON form by runtime type and stops past 256 nested levels. Pretty works on
 * the text alone, keeping a nesting count and noting whether it is inside a string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace BelviMex.CoreClasses
{
    /// <summary>
    /// JSON text reader and writer behind the LgJson nodes.
    ///
    /// Parsed data is plain objects: an object becomes Dictionary&lt;string, object&gt; (keys in
    /// document order), an array List&lt;object&gt;, a whole number long (double when it does not fit),
    /// any other number double, plus string, bool and null.
    /// </summary>
    internal static class LgJsonText
    {
        #region Parsing

        /// <summary>
        /// Parses one JSON value. Strict parsing accepts standard JSON only; otherwise trailing
        /// commas before a closing bracket are tolerated. Throws FormatException on bad input.
        /// </summary>
        public static object Parse(string text, bool bStrict)
        {
            // A new Reader for each call keeps the cursor private to this parse, so one parse
            // cannot leave state behind for the next.
            Reader reader = new Reader(text, bStrict);
            reader.SkipWhitespace();
            object value = reader.ReadValue();
            reader.SkipWhitespace();
            // Whitespace after the value is allowed, but any other text is an error. For example,
            // in "1 2" the value 1 ends at position 1, whitespace moves the cursor to 2, and the
            // error reports position 2.
            if (!reader.AtEnd)
            {
                throw reader.Error("Unexpected text after the JSON value");
            }
            return value;
        }

        private class Reader
        {
            private readonly string _Text;
            private readonly bool _bStrict;
            /// <summary>
            /// Index of the next unread character. Each reader method moves it past what it
            /// consumed, and Error reports its current value.
            /// </summary>
            private int _Pos;

            public Reader(string text, bool bStrict)
            {
                // Null text reads as empty, so Parse(null) fails with "Unexpected end" at position
                // 0 instead of a null reference error.
                _Text = text ?? string.Empty;
                _bStrict = bStrict;
                _Pos = 0;
            }

            public bool AtEnd
            {
                get { return _Pos >= _Text.Length; }
            }

            /// <summary>
            /// Returns the exception instead of throwing it, so each caller writes throw Error(...)
            /// and the throw is visible where it happens.
            /// </summary>
            public FormatException Error(string what)
            {
                return new FormatException(what + " at position " + _Pos + " of the JSON text.");
            }

            public void SkipWhitespace()
            {
                // char.IsWhiteSpace accepts more characters than the four whitespace characters
                // JSON defines, and it does so in strict mode too. A non-breaking space, for
                // example, is skipped.
                while (_Pos < _Text.Length && char.IsWhiteSpace(_Text[_Pos]))
                {
                    _Pos++;
                }
            }

            public object ReadValue()
            {
                if (AtEnd)
                {
                    throw Error("Unexpected end");
                }

                // The choice is made on the first character only. The literals true, false and
                // null are then checked in full by ReadLiteral.
                char c = _Text[_Pos];
                switch (c)
                {
                    case '{':
                        return ReadObject();
                    case '[':
                        return ReadArray();
                    case '"':
                        return ReadString();
                    case 't':
                        ReadLiteral("true");
                        return true;
                    case 'f':
                        ReadLiteral("false");
                        return false;
                    case 'n':
                        ReadLiteral("null");
                        return null;
                    default:
                        // A value may start only with '-' or a digit, so "+1" and ".5" fail here
                        // as an unexpected character.
                        if (c == '-' || (c >= '0' && c <= '9'))
                        {
                            return ReadNumber();
                        }
                        throw Error("Unexpected character '" + c + "'");
                }
            }

            private void ReadLiteral(string literal)
            {
                // Compares the literal against the text at the cursor. If the text ends early, as
                // in "tru", the comparison fails. Text that continues, as in "trueX", passes here
                // and leaves "X" for the caller to reject.
                if (string.CompareOrdinal(_Text, _Pos, literal, 0, literal.Length) != 0)
                {
                    throw Error("Unknown literal");
                }
                _Pos += literal.Length;
            }

            private Dictionary<string, object> ReadObject()
            {
                Dictionary<string, object> result = new Dictionary<string, object>();
                // Entered only from ReadValue, which has already seen '{' at the cursor.
                _Pos++; // {
                SkipWhitespace();
                // An empty object is handled before the loop, so "{}" parses in strict mode too.
                if (!AtEnd && _Text[_Pos] == '}')
                {
                    _Pos++;
                    return result;
                }

                while (true)
                {
                    SkipWhitespace();
                    // In lenient mode a '}' right after a comma ends the object, so {"a":1,} gives
                    // one member. In strict mode the same text fails on the next check, because
                    // '}' is not a quoted key.
                    if (!_bStrict && !AtEnd && _Text[_Pos] == '}' && result.Count > 0)
                    {
                        _Pos++;
                        return result;
                    }
                    // Keys must be quoted strings in both modes, so {a:1} always fails.
                    if (AtEnd || _Text[_Pos] != '"')
                    {
                        throw Error("Expected a key string");
                    }
                    string key = ReadString();
                    SkipWhitespace();
                    if (AtEnd || _Text[_Pos] != ':')
                    {
                        throw Error("Expected ':'");
                    }
                    _Pos++;
                    SkipWhitespace();
                    // A repeated key keeps its first position and takes the last value.
                    result[key] = ReadValue();
                    SkipWhitespace();
                    if (AtEnd)
                    {
                        throw Error("Unterminated object");
                    }
                    // Reads and consumes the separator in one step. After a comma the loop skips
                    // whitespace again before the next key.
                    char c = _Text[_Pos++];
                    if (c == '}')
                    {
                        return result;
                    }
                    if (c != ',')
                    {
                        throw Error("Expected ',' or '}'");
                    }
                }
            }

            private List<object> ReadArray()
            {
                List<object> result = new List<object>();
                _Pos++; // [
                SkipWhitespace();
                if (!AtEnd && _Text[_Pos] == ']')
                {
                    _Pos++;
                    return result;
                }

                while (true)
                {
                    SkipWhitespace();
                    // Same trailing-comma rule as in objects. Lenient mode reads [1,2,] as two
                    // items. Strict mode reaches ReadValue on the ']' and fails with "Unexpected
                    // character ']'".
                    if (!_bStrict && !AtEnd && _Text[_Pos] == ']' && result.Count > 0)
                    {
                        _Pos++;
                        return result;
                    }
                    // A JSON null is added as a null item, so the list can contain nulls.
                    result.Add(ReadValue());
                    SkipWhitespace();
                    if (AtEnd)
                    {
                        throw Error("Unterminated array");
                    }
                    char c = _Text[_Pos++];
                    if (c == ']')
                    {
                        return result;
                    }
                    if (c != ',')
                    {
                        throw Error("Expected ',' or ']'");
                    }
                }
            }

            private string ReadString()
            {
                StringBuilder sb = new StringBuilder();
                // The cursor is on the opening quote here. ReadValue and the key check in
                // ReadObject both make sure of this before calling.
                _Pos++; // opening quote
                while (true)
                {
                    if (AtEnd)
                    {
                        throw Error("Unterminated string");
                    }
                    char c = _Text[_Pos++];
                    if (c == '"')
                    {
                        break;
                    }
                    if (c != '\\')
                    {
                        // Only strict mode rejects raw characters below space, such as a literal
                        // tab or newline inside quotes. Lenient mode copies them as they are.
                        if (c < ' ' && _bStrict)
                        {
                            throw Error("Control character in string");
                        }
                        sb.Append(c);
                        continue;
                    }
                    if (AtEnd)
                    {
                        throw Error("Unterminated escape");
                    }
                    char e = _Text[_Pos++];
                    switch (e)
                    {
                        case '"': sb.Append('"'); break;
                        case '\\': sb.Append('\\'); break;
                        case '/': sb.Append('/'); break;
                        case 'b': sb.Append('\b'); break;
                        case 'f': sb.Append('\f'); break;
                        case 'n': sb.Append('\n'); break;
                        case 'r': sb.Append('\r'); break;
                        case 't': sb.Append('\t'); break;
                        case 'u':
                            // The escape needs four more characters after 'u'. Fewer than that
                            // fails before Substring is called.
                            if (_Pos + 4 > _Text.Length)
                            {
                                throw Error("Short unicode escape");
                            }
                            int code;
                            if (!int.TryParse(_Text.Substring(_Pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                            {
                                throw Error("Bad unicode escape");
                            }
                            // Four hex digits give at most 0xFFFF, so the cast to char cannot lose
                            // bits.
                            sb.Append((char)code);
                            _Pos += 4;
                            break;
                        default:
                            throw Error("Unknown escape '\\" + e + "'");
                    }
                }
                return sb.ToString();
            }

            private object ReadNumber()
            {
                int start = _Pos;
                bool bIsInteger = true;
                // Only a leading minus is consumed here. Any later '-' is taken as an exponent
                // sign and marks the number as not whole.
                if (_Text[_Pos] == '-')
                {
                    _Pos++;
                }
                while (!AtEnd)
                {
                    char c = _Text[_Pos];
                    if (c >= '0' && c <= '9')
                    {
                        _Pos++;
                    }
                    else if (c == '.' || c == 'e' || c == 'E' || c == '+' || c == '-')
                    {
                        bIsInteger = false;
                        _Pos++;
                    }
                    else
                    {
                        break;
                    }
                }

                string number = _Text.Substring(start, _Pos - start);
                // Whole numbers try long first. A value such as 9223372036854775808 does not fit
                // in a long, so it falls through to double. Leading zeros pass both parses, so
                // "007" reads as 7.
                if (bIsInteger)
                {
                    long whole;
                    if (long.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole))
                    {
                        return whole;
                    }
                }
                double real;
                // NumberStyles.Float with the invariant culture always uses '.' as the decimal
                // point, whatever the machine's locale.
                if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
                {
                    throw Error("Bad number '" + number + "'");
                }
                return real;
            }
        }

        #endregion

        #region Writing

        /// <summary>
        /// Compact JSON for a value: nodes, dictionaries with string keys, lists and arrays,
        /// strings, numbers, bools, enums (as their number) and null. Anything else is written as
        /// its ToString() text. NaN and infinities, which JSON cannot hold, are written as null.
        /// </summary>
        public static string Serialize(object value)
        {
            StringBuilder sb = new StringBuilder();
            // Starts at depth 0; each nested dictionary or list adds one.
            Write(sb, value, 0);
            return sb.ToString();
        }

        private static void Write(StringBuilder sb, object value, int depth)
        {
            // More than 256 nested levels throws instead of exhausting the stack. A list that
            // contains itself reaches this limit after 257 calls.
            if (depth > 256)
            {
                throw new InvalidOperationException("JSON data nests too deep (is it circular?)");
            }

            LgJsonNode node = value as LgJsonNode;
            if (node != null)
            {
                // A node is replaced by its data, and the data is written by the same type rules.
                // A node with no data writes null.
                value = node._GetData();
            }

            if (value == null)
            {
                sb.Append("null");
            }
            else if (value is string)
            {
                WriteString(sb, (string)value);
            }
            else if (value is bool)
            {
                sb.Append((bool)value ? "true" : "false");
            }
            else if (value is Enum)
            {
                // Enums are tested before the numeric types and written as their underlying
                // number, so a member with value 2 writes 2, not its name.
                sb.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture));
            }
            else if (value is float)
            {
                float f = (float)value;
                if (float.IsNaN(f) || float.IsInfinity(f))
                {
                    sb.Append("null");
                }
                else
                {
                    // "R" writes text that parses back to the same value, so 0.1f writes 0.1 and
                    // not a longer expansion.
                    sb.Append(f.ToString("R", CultureInfo.InvariantCulture));
                }
            }
            else if (value is double)
            {
                double d = (double)value;
                if (double.IsNaN(d) || double.IsInfinity(d))
                {
                    sb.Append("null");
                }
                else
                {
                    sb.Append(d.ToString("R", CultureInfo.InvariantCulture));
                }
            }
            else if (value is char)
            {
                WriteString(sb, value.ToString());
            }
            else if (value is sbyte || value is byte || value is short || value is ushort || value is int
                || value is uint || value is long || value is ulong || value is decimal)
            {
                // Integer types and decimal are written without quotes using the invariant
                // culture, so 1.5m writes 1.5 in any locale.
                sb.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
            }
            else if (value is IDictionary)
            {
                // Dictionaries are tested before IEnumerable, because a dictionary would otherwise
                // be written as a list of entries. Each key is turned into text, so an int key 3
                // becomes "3".
                IDictionary dictionary = (IDictionary)value;
                sb.Append('{');
                bool bFirst = true;
                foreach (DictionaryEntry entry in dictionary)
                {
                    if (!bFirst)
                    {
                        sb.Append(',');
                    }
                    bFirst = false;
                    WriteString(sb, Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
                    sb.Append(':');
                    Write(sb, entry.Value, depth + 1);
                }
                sb.Append('}');
            }
            else if (value is IEnumerable)
            {
                // Lists, arrays and any other sequence are written in the order they enumerate.
                sb.Append('[');
                bool bFirst = true;
                foreach (object item in (IEnumerable)value)
                {
                    if (!bFirst)
                    {
                        sb.Append(',');
                    }
                    bFirst = false;
                    Write(sb, item, depth + 1);
                }
                sb.Append(']');
            }
            else if (value is IFormattable)
            {
                // Any other formattable value is written as a quoted string in invariant-culture
                // text.
                WriteString(sb, ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
            }
            else
            {
                WriteString(sb, value.ToString());
            }
        }

        /// <summary>
        /// Escapes the quote, the backslash and all characters below space. '/' is left as it is,
        /// and the parser accepts it either way.
        /// </summary>
        private static void WriteString(StringBuilder sb, string text)
        {
            sb.Append('"');
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                        {
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            sb.Append('"');
        }

        /// <summary>
        /// Re-indents JSON text, two spaces a level, one member or item a line. The text itself
        /// (numbers, escapes, key order) is kept as it is; it is not re-parsed.
        /// </summary>
        public static string Pretty(string json)
        {
            // Null or empty input is returned unchanged.
            if (string.IsNullOrEmpty(json))
            {
                return json;
            }

            StringBuilder sb = new StringBuilder();
            int indent = 0;
            bool bInString = false;
            for (int i = 0; i < json.Length; i++)
            {
                char c = json[i];
                // Inside a string every character is copied as it is. A backslash also copies the
                // next character, so an escaped quote does not end the string.
                if (bInString)
                {
                    sb.Append(c);
                    if (c == '\\' && i + 1 < json.Length)
                    {
                        sb.Append(json[++i]);
                    }
                    else if (c == '"')
                    {
                        bInString = false;
                    }
                    continue;
                }

                // Outside strings the input's own whitespace is dropped by the default branch.
                // This means text that is already indented gets re-indented, not indented twice.
                switch (c)
                {
                    case '"':
                        bInString = true;
                        sb.Append(c);
                        break;
                    case '{':
                    case '[':
                        {
                            // Empty containers stay on one line: {} and [].
                            int next = i + 1;
                            while (next < json.Length && char.IsWhiteSpace(json[next]))
                            {
                                next++;
                            }
                            char close = (c == '{') ? '}' : ']';
                            // An opener whose next non-blank character is the matching closer is
                            // written as "{}" or "[]". i jumps to that closer so the closer is not
                            // handled a second time.
                            if (next < json.Length && json[next] == close)
                            {
                                sb.Append(c).Append(close);
                                i = next;
                            }
                            else
                            {
                                sb.Append(c);
                                indent++;
                                NewLine(sb, indent);
                            }
                        }
                        break;
                    case '}':
                    case ']':
                        // The count drops before the newline, so a closer lines up with the line
                        // that opened it. For example, {"a":1} becomes "{", then two spaces and
                        // "a": 1 on the next line, then "}" on its own line.
                        indent--;
                        NewLine(sb, indent);
                        sb.Append(c);
                        break;
                    case ',':
                        sb.Append(c);
                        NewLine(sb, indent);
                        break;
                    case ':':
                        sb.Append(": ");
                        break;
                    default:
                        if (!char.IsWhiteSpace(c))
                        {
                            sb.Append(c);
                        }
                        break;
                }
            }
            return sb.ToString();
        }

        private static void NewLine(StringBuilder sb, int indent)
        {
            sb.Append('\n');
            // Math.Max keeps the indent at zero or more when the text has more closers than
            // openers.
            sb.Append(' ', Math.Max(0, indent) * 2);
        }

        #endregion
    }
}
