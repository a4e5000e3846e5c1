using UnityEngine;

namespace Stages
{
  public class Intro : MonoBehaviour
  {
    public string MainMenuSceneName;
    public GUIText Loading;
    private AsyncOperation _tmpAsync;

    private void Start()
    {
      Loading.text = string.Empty;
      StartCoroutine(ShowBack());
    }

    private System.Collections.IEnumerator ShowBack()
    {
      _tmpAsync = Application.LoadLevelAsync(MainMenuSceneName);

      while (!_tmpAsync.isDone)
      {
        // Unity's async load progress stops at 0.9 before activation, so 0.9 and above is shown as
        // 100%.
        Loading.text = string.Format("LOADING {0:0}%", (int)((_tmpAsync.progress >= 0.9f ? 1f : _tmpAsync.progress) * 100));
        yield return null;
      }

      Loading.text = "LOADING 100%";
      yield return null;
    }
  }
}
