namespace EvneNo.Interactivity
{
    public interface ISingleSelectedTarget<T>
    {
        T Selected { get; }
    }
}
