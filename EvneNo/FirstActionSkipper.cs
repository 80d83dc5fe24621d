using System;

namespace EvneNo {
    /// <summary>
    /// Skips the first action it is given and runs every later one, as for delimiters between items.
    /// </summary>
    public class FirstActionSkipper {
        private bool skipped;

        public void Action(Action action) {
            if(!skipped) {
                skipped = true;
                return;
            }
            action();
        }
    }
}
