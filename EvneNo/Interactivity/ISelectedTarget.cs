using System.Collections.Generic;

namespace EvneNo.Interactivity
{
    public interface ISelectedTarget<T>
    {
        IList<T> Selected { get; }
    }
}
