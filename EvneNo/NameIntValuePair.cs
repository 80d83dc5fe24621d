/*
 * Name/value pair fixed to int values, passing its arguments to the base constructors.
 */
namespace EvneNo {
    public class NameIntValuePair: NameValuePair<int> {
        public NameIntValuePair() {}

        public NameIntValuePair(string name, int value): base(name, value) {}
    }
}
