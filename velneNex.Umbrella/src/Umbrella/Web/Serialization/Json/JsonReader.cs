using System;
using System.IO;
using System.Text;

namespace Umbrella.Web.Serialization.Json
{
    /// <summary>
    /// Forward-only reading of JSON text, one character at a time.
    /// </summary>
    internal class JsonReader
    {
        private readonly TextReader _reader;

        public JsonReader(TextReader reader)
        {
            _reader = reader;
        }

        public char ReadNonWhiteSpaceChar()
        {
            char c;
            do
            {
                c = ReadChar();
            } while (char.IsWhiteSpace(c));
            return c;
        }

        /// <summary>
        /// Skips strings and nested arrays and objects. Returns true when c is reached, false when
        /// the closing bracket or brace of the current level (or the end of the text) is reached
        /// first; overChar is the character that stopped it.
        /// </summary>
        public bool SkipToCharOrClosingChar(char c, out char? overChar)
        {
            var depth = 0;
            int read;
            while ((read = _reader.Read()) != -1)
            {
                var current = (char)read;
                if (current == '"')
                {
                    ReadString();
                    continue;
                }
                if (depth == 0 && current == c)
                {
                    overChar = current;
                    return true;
                }
                if (current == '[' || current == '{')
                    depth++;
                else if (current == ']' || current == '}')
                {
                    if (depth == 0)
                    {
                        overChar = current;
                        return false;
                    }
                    depth--;
                }
            }
            overChar = null;
            return false;
        }

        /// <summary>
        /// Reads the value that starts with firstChar: a string gives its unescaped text, null gives
        /// null, a number, true or false gives its text, and an array or object gives its JSON text.
        /// overChar is the character read past the value, or null when the value ended on its own
        /// last character.
        /// </summary>
        public string ReadValue(char firstChar, out char? overChar)
        {
            overChar = null;
            if (firstChar == '"')
                return ReadString();

            var text = new StringBuilder().Append(firstChar);
            if (firstChar == '[' || firstChar == '{')
            {
                var depth = 1;
                var inString = false;
                while (depth > 0)
                {
                    var c = ReadChar();
                    text.Append(c);
                    if (inString)
                    {
                        if (c == '\\')
                            text.Append(ReadChar());
                        else if (c == '"')
                            inString = false;
                    }
                    else if (c == '"')
                        inString = true;
                    else if (c == '[' || c == '{')
                        depth++;
                    else if (c == ']' || c == '}')
                        depth--;
                }
                return text.ToString();
            }

            int read;
            while ((read = _reader.Read()) != -1)
            {
                var c = (char)read;
                if (c == ',' || c == ']' || c == '}' || char.IsWhiteSpace(c))
                {
                    overChar = c;
                    break;
                }
                text.Append(c);
            }
            var value = text.ToString();
            return value == "null" ? null : value;
        }

        /// <summary>
        /// Reads the rest of a string whose opening quote was read, and the closing quote.
        /// </summary>
        private string ReadString()
        {
            var text = new StringBuilder();
            while (true)
            {
                var c = ReadChar();
                if (c == '"')
                    return text.ToString();
                if (c != '\\')
                {
                    text.Append(c);
                    continue;
                }
                c = ReadChar();
                switch (c)
                {
                    case 'b': text.Append('\b'); break;
                    case 'f': text.Append('\f'); break;
                    case 'n': text.Append('\n'); break;
                    case 'r': text.Append('\r'); break;
                    case 't': text.Append('\t'); break;
                    case 'u':
                        var hex = new string(new[] { ReadChar(), ReadChar(), ReadChar(), ReadChar() });
                        text.Append((char)Convert.ToInt32(hex, 16));
                        break;
                    default: text.Append(c); break;
                }
            }
        }

        private char ReadChar()
        {
            var read = _reader.Read();
            if (read == -1)
                throw new EndOfStreamException("Unexpected end of JSON text.");
            return (char)read;
        }
    }
}
