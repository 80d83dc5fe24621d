namespace EvneNo {
    public interface ICloneable<out T> {
        T Clone();
    }
}
