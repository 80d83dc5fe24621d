/*
 * A handler given a single typed argument, with no sender.
 */
namespace EvneNo {
    public delegate void TypedEventHandler<in T>(T arg);
}
