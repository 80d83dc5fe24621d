/*
 * An IThreadedProcessor with only a settable IsStop flag and no other behavior.
 */
namespace EvneNo {
    public class DummyThreadedProcessor: IThreadedProcessor {
        public bool IsStop { get; set; }
    }
}
