/*
 * Holds a string key and value that stay settable. FormParameters keeps one per Add, so changing
 * one after adding changes the encoded output.
 */
using CA.Core;

namespace Telvonex.Net
{
    public class KeyValuePair
    {
        private string key;
        private string value;
        public KeyValuePair(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key
        {
            get
            {
                return key;
            }

            set
            {
                key = value;
            }
        }

        public string Value
        {
            get
            {
                return value;
            }

            // Setting Value to null after adding makes GetParameterString write "key=", or skip
            // the pair when null values are skipped.
            set
            {
                this.value = value;
            }
        }
    }
}
