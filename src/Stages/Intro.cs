/*
 * Loads the main menu scene in the background and shows the load percentage in a GUIText.
 */
using UnityEngine;

namespace Stages
{
  public class Intro : MonoBehaviour
  {
    public string MainMenuSceneName;
    public GUIText Loading;
    private AsyncOperation _loadOperation;

    private void Start()
    {
      Loading.text = string.Empty;
      StartCoroutine(ShowBack());
    }

    private System.Collections.IEnumerator ShowBack()
    {
      _loadOperation = Application.LoadLevelAsync(MainMenuSceneName);

      while (!_loadOperation.isDone)
      {
        // Readings of 0.9 or more are shown as 100%, and the value is truncated to a whole
        // percent.
        Loading.text = string.Format("LOADING {0:0}%", (int)((_loadOperation.progress >= 0.9f ? 1f : _loadOperation.progress) * 100));
        yield return null;
      }

      Loading.text = "LOADING 100%";
      yield return null;
    }
  }
}
