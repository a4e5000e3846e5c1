/*
 * A stage editor with nothing to configure: applying always reports success, and no scene objects
 * are listed as disabled.
 */
using Base;

namespace Stages
{
  public class StageEditor2 : StageEditor
  {
    public override string ApplyProperties()
    {
      return "Pomyślnie zastosowano zmiany.";
    }

    public override string GetDisabledSceneObjects()
    {
      return string.Empty;
    }
  }
}
