/*
 * Companion to InitialExecution that closes each frame phase: it ends fixed update, runs the last
 * and late updates, and ends the frame. A coroutine started in Awake calls OnDisplaying after each
 * frame renders.
 */
using System.Collections;
using JetBrains.Annotations;
using UnityEngine;

namespace Melvezo
{
  [AddComponentMenu(ProductName.FRAMEWORK + "/LastExecution")]
  public class LastExecution : MonoBehaviour
  {
    public const int SCRIPT_EXE_ORDER = 1000;

    void Awake()
    {
      StartCoroutine(ExecutionInEndOfFrame());
    }



    void FixedUpdate()
    {
      GameSystem.EndFixedUpdate();
    }



    void Update()
    {
      GameSystem.LastUpdate();
    }



    void LateUpdate()
    {
      GameSystem.LateUpdate();
      // EndFrame follows LateUpdate, so late-update work is still counted within the current
      // frame.
      GameSystem.EndFrame();
    }



    [UsedImplicitly]
    IEnumerator ExecutionInEndOfFrame()
    {
      var eof = new WaitForEndOfFrame();
      while (true) {
        yield return eof;
        GameSystem.OnDisplaying();
      }
    }
  }
}
