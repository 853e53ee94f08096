/*
 * Holds a list of character entries, each with a name, a horizontal flip flag and a position.
 */
namespace MT {

  using Melvezo;
  using System.Collections.Generic;
  using UnityEngine; 

  public class CharacterView : MonoBehaviour {

    public List<CharacterInfo> CharacterInfos = new List<CharacterInfo>(); 

    public class CharacterInfo {
      public string Name;
      public bool FlipX;
      public PointF Position;
    }
  }
}
