/*
 * Marker attribute for properties that carries no data of its own.
 */
using System;

namespace EvneNo {
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DebugLogAttribute: Attribute {}
}
