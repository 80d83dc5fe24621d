/*
 * Contract for a model with a parameterless Initialize step.
 */
namespace EvneNo
{
  public interface IInitializableModel
  {
    void Initialize();
  }
}
