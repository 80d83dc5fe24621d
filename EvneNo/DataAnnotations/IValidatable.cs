using System.Collections.Generic;

namespace EvneNo.DataAnnotations
{
  public interface IValidatable : IInitializableModel
  {
    /// <summary>
    /// ExtraValidate adds its errors to the given list.
    /// </summary>
    bool ShouldValidate { get; }

    void ExtraValidate(IList<ErrorInfo> errors);
  }
}
