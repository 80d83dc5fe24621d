/*
 * Initializable model that can opt into validation and add extra errors.
 */
using System.Collections.Generic;

namespace EvneNo.DataAnnotations
{
  public interface IValidatable : IInitializableModel
  {
    bool ShouldValidate { get; }

    void ExtraValidate(IList<ErrorInfo> errors);
  }
}
