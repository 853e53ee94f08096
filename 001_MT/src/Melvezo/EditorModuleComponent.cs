/*
 * Component holding inspector-set module names and a load-time print flag; it has no behaviour of
 * its own.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melvezo
{
  [AddComponentMenu(ProductName.FRAMEWORK + "/EditorModuleComponent")]
  public class EditorModuleComponent : MonoBehaviour
  {
    public List<string> ModuleNames;
    public bool PrintLoadTime;
  }
}
