namespace EvneNo {
    public interface INameValuePair {
        string Name { get; set; }
        object Value { get; set; }
    }
}
