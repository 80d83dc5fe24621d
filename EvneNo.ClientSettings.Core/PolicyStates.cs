/*
 * Combinable policy flags: GenerateAttachments 1 plus AllowSkippingWhenInGeneration 2 gives 3.
 */
using System;

namespace EvneNo.ClientSettings.Core
{
  [Flags]
  public enum PolicyStates
  {
    None = 0,
    GenerateAttachments = 1 << 0,
    AllowSkippingWhenInGeneration = 1 << 1,
  }
}
