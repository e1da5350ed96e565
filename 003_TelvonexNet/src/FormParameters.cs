/*
 * Collects ordered key/value pairs and joins them into a form-encoded string. Each key and value
 * is escaped by QuoteUrlPath and written as key=value, with '&' between the pairs. Characters up
 * to 255 come from a static 256-entry table built once. In that table letters, digits, apostrophe,
 * space, underscore, dot and dash stay as they are, and every other character becomes %xx. Spaces
 * are written as '+', and characters above 255 are written as their UTF-8 bytes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;

namespace Telvonex.Net
{
    public class FormParameters
    {
        private const string NoQuoting = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789' _.-";
        private readonly List<KeyValuePair> parameters = new List<KeyValuePair>();
        private static readonly string[] quoteArray = InitializeQuoteArray();

        private static string[] InitializeQuoteArray()
        {
            var qarr = new string[256];
            for (int i = 0; i < 256; i++)
            {
                char c = (char)i;
                if (NoQuoting.IndexOf(c) == -1)
                {
                    // Lower-case two-digit hex of the code, so '&' (38) becomes "%26" and '=' (61)
                    // becomes "%3d". Values containing them then cannot break the pair structure.
                    qarr[i] = string.Format(CultureInfo.InvariantCulture, "%{0:x2}", i);
                }
                else
                {
                    qarr[i] = c.ToString(CultureInfo.InvariantCulture);
                }
            }

            return qarr;
        }

        public void Add(string key, string value)
        {
            // Only keys are checked: a null value is accepted and encoded as an empty string
            // later. Duplicate keys are kept as separate pairs.
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            var keyValuePair = new KeyValuePair(key, value);
            parameters.Add(keyValuePair);
        }

        public ReadOnlyCollection<KeyValuePair> Parameters
        {
            get
            {
                // A read-only wrapper over the live list, so pairs added later show up through it
                // too.
                return new ReadOnlyCollection<KeyValuePair>(parameters);
            }
        }

        public int Count
        {
            get
            {
                return parameters.Count;
            }
        }

        public string GetParameterString(bool skipNullValuedParameters)
        {
            var parameterString = new StringBuilder();
            foreach (var parameter in Parameters)
            {
                // Empty values are skipped as well as nulls. For example, pairs ("a","1") and
                // ("b",null) give "a=1" when skipping and "a=1&b=" when not.
                if (!skipNullValuedParameters || !string.IsNullOrEmpty(parameter.Value))
                {
                    parameterString.Append(string.Format(
                        CultureInfo.InvariantCulture,
                        "{0}={1}&",
                        QuoteUrlPath(parameter.Key, true),
                        QuoteUrlPath(parameter.Value, true)));
                }
            }

            if (parameterString.Length > 0)
            {
                // Drops the trailing '&'. When no pair was written, the result is an empty string.
                parameterString.Remove(parameterString.Length - 1, 1);
            }

            return parameterString.ToString();
        }

        private static string QuoteUrlPath(string str, bool quoteSpace)
        {
            var sb = new StringBuilder();
            // One encoder for the whole string holds a high surrogate until its low surrogate
            // follows, so a pair outside the BMP gives its single 4-byte sequence.
            var encoder = new UTF8Encoding().GetEncoder();
            // A null value gives an empty string, so its pair is sent as "key=".
            foreach (char c in str ?? string.Empty)
            {
                if (quoteSpace && c == ' ')
                {
                    sb.Append("+");
                }
                else
                {
                    // Space never reaches the table here, because quoteSpace is true in every call
                    // shown.
                    if (c <= 255)
                    {
                        sb.Append(quoteArray[c]);
                    }
                    else
                    {
                        sb.Append(ToHexString(c, encoder));
                    }
                }
            }

            return sb.ToString();
        }

        private static string ToHexString(char chr, Encoder encoder)
        {
            // A high surrogate gives a count of 0 while the encoder holds it. For example, '€'
            // (U+20AC) gives bytes e2 82 ac, written as "%e2%82%ac".
            byte[] bytes = new byte[Encoding.UTF8.GetMaxByteCount(1)];
            int count = encoder.GetBytes(new[] { chr }, 0, 1, bytes, 0, false);
            var sb = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "%{0}", Convert.ToString(bytes[i], 16));
            }

            return sb.ToString();
        }

        public string GetParameterString()
        {
            return GetParameterString(false);
        }
    }
}
