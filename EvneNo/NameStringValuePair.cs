/*
 * Name/value pair fixed to string values. The copy constructor takes another pair's name and
 * value, and value defaults to null.
 */
using JetBrains.Annotations;

namespace EvneNo {
    public class NameStringValuePair: NameValuePair<string> {
        public NameStringValuePair() {}

        public NameStringValuePair([NotNull] NameStringValuePair pair)
            : base(pair) {}

        public NameStringValuePair(string name, string value = null)
            : base(name, value) {}
    }
}
