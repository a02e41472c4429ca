/*
 * Builds a JSON text by appending fragments to one StringBuilder. Every value, object and array is
 * followed by a trailing comma. Callers open and close objects and arrays in nesting order, and
 * call RemoveLastComma wherever a comma must not come before a closing bracket or end the text.
 * The end methods do this themselves before closing. No nesting state is tracked, so calls that
 * are out of order produce text that is not valid JSON, and nothing reports it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace TorviVio.Internal
{
    internal class JsonStringWriter
    {
        public JsonStringWriter()
        {
            _jsonBuilder = new StringBuilder();
        }

        private StringBuilder _jsonBuilder;

        /// <summary>
        /// A null name writes an anonymous object, as used for array elements and the root. Any
        /// other name writes a key first, so WriteBeginObject("head") appends "head":{.
        /// </summary>
        public void WriteBeginObject(string name)
        {
            if (name != null)
            {
                _jsonBuilder.Append("\"");
                _jsonBuilder.Append(name);
                _jsonBuilder.Append("\":{");
            }
            else
            {
                _jsonBuilder.Append("{");
            }
        }

        /// <summary>
        /// Example: after {"a":1, this strips the comma and appends }, giving {"a":1}, with a new
        /// trailing comma for the enclosing level.
        /// </summary>
        public void WriteEndObject()
        {
            RemoveLastComma();
            _jsonBuilder.Append("},");
        }

        public void WriteBeginArray(string name)
        {
            if (name != null)
            {
                _jsonBuilder.Append("\"");
                _jsonBuilder.Append(name);
                _jsonBuilder.Append("\":[");
            }
            else
            {
                _jsonBuilder.Append("[");
            }
        }

        public void WriteEndArray()
        {
            RemoveLastComma();
            _jsonBuilder.Append("],");
        }

        /// <summary>
        /// A null value writes nothing at all, so the key is left out. The name is not escaped;
        /// only the value has backslash, quote, slash and control characters escaped.
        /// </summary>
        public void WriteField(string name, string val)
        {
            if (val == null)
            {
                return;
            }
            else
            {
                _jsonBuilder.Append("\"");
                _jsonBuilder.Append(name);
                _jsonBuilder.Append("\":");
                // Backslashes are doubled first so that the backslashes added for quotes and
                // slashes are not doubled again. For example, a"b becomes a\"b and a/b becomes
                // a\/b.
                val = val.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("/", "\\/");
                val = Regex.Replace(val, @"[\x00-\x1f]", m => string.Format("\\u{0:x4}", (int)m.Value[0]));
                _jsonBuilder.Append("\"");
                _jsonBuilder.Append(val);
                _jsonBuilder.Append("\",");
            }
        }

        public void WriteField(string name, DateTime val)
        {
            WriteField(name, val.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// Integers are written unquoted, so a count of 3 appends "count":3, to the text.
        /// </summary>
        public void WriteField(string name, int val)
        {
            _jsonBuilder.Append("\"");
            _jsonBuilder.Append(name);
            _jsonBuilder.Append("\":");
            _jsonBuilder.Append(val.ToString());
            _jsonBuilder.Append(",");
        }

        public override string ToString()
        {
            return _jsonBuilder.ToString();
        }

        /// <summary>
        /// Removes at most one comma, and only when it is the last character. Calling it twice, or
        /// on text ending in a bracket or on an empty builder, changes nothing.
        /// </summary>
        public void RemoveLastComma()
        {
            int lastPos = _jsonBuilder.Length - 1;
            if (lastPos >= 0 && _jsonBuilder[lastPos] == ',')
            {
                _jsonBuilder.Remove(lastPos, 1);
            }
        }
    }
}
