/*
 * A handler given a typed sender and typed event arguments.
 */
namespace EvneNo {
    public delegate void TypedEventHandler<in TSender, in TArgs>(TSender sender, TArgs args);
}
