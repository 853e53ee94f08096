/*
 * A scene prop component that finds the town interaction row matching this game object's name for
 * a region and map, and plays a short squash-and-restore bounce on its transform scale. The bounce
 * runs as a chore coroutine. The chore and originalScale fields are shared between
 * PlayBounceAnimation and the coroutine, so a restarted bounce can undo an interrupted one before
 * capturing the scale again.
 */
using System.Collections;
using Melvezo;
using MT.Model;
using UnityEngine;

namespace MT {
public class Prop : UnityComponent {
[HideInInspector]
public bool OffsetFromPosition;
public bool IsMovable;
public int AncillaryOrder;
public string ConnectedMap;
public TownPortalModule.IndicatorType IndicatorType;
public PointI Size = PointI.Zero;
public PointI Bottom = PointI.Zero;
public Vector2 Offset = Vector2.zero;
public const float BOUNCE_SCALE_FACTOR = 0.98f;
public const float BOUNCE_DOWN_DURATION = 0.1f;
public const float BOUNCE_UP_DURATION = 0.15f;

[Managed]
Chore chore = null;

Vector3 originalScale;

/// <summary>
/// Splits the id on '|' and returns the last token only when there are at least three tokens. For
/// example, "a|b|c" gives "c", while "a|b" gives an empty string.
/// </summary>
public static string ParsePropNameFromInteractionId(string interactionId) {
  var tokens = interactionId.Split('|');
  if (tokens.Length < 3) {
    return string.Empty;
  }
  return tokens[tokens.Length-1];
}


// if exists, returns interactionId. if none, returns an empty string.
public string FindActivePropInteractionId(string regionId, string map) {
  if (regionId.IsNullOrEmpty()) {
    return string.Empty;
  }
  // The region's first map acts as the main map and is used when map is null or empty. Rows with
  // an empty Map match only when the query is for the main map.
  string mainMap = GameDB.RegionTable[regionId].Maps[0];
  map = !map.IsNullOrEmpty() ? map : mainMap;
  var row = GameDB.TownInteractionTable.Rows.Find(x =>
    x.RegionId == regionId
    && (x.Map == map || (map == mainMap && x.Map.IsNullOrEmpty()))
    && x.PropName == gameObject.name
    && x.InteractionType == InteractionType.ActiveProp
  );
  return row != null ? row.Id : string.Empty;
}


public void PlayBounceAnimation() {
  if (chore != null && chore.IsExecuting) {
    chore.Cancel();
    // The coroutine takes the current localScale as its rest scale. Without this reset, a bounce
    // cut off mid-squash would make the shrunken scale the new rest size, and the prop would
    // shrink further with each repeat.
    gameObject.transform.localScale = originalScale;
  }
  chore = Chore.Execute(PlayBounceAnimationImpl);
}


IEnumerator PlayBounceAnimationImpl() {
  originalScale = gameObject.transform.localScale;
  // The scale goes down to 98% with CircOut over 0.1s, then returns to the captured scale with
  // CircIn over 0.15s. For example, 1 goes to 0.98 and back to 1.
  yield return TweenAnimation.Play(new TweenAnimation.Data() {
    AnimType = TweenAnimation.AnimationType.Scale,
    EasingFunc = Easing.CircOut,
    Tr = this.gameObject.transform,
    ScaleFrom = this.gameObject.transform.localScale,
    ScaleTo = this.gameObject.transform.localScale * BOUNCE_SCALE_FACTOR,
    Duration = BOUNCE_DOWN_DURATION,
  });
  yield return TweenAnimation.Play(new TweenAnimation.Data() {
    AnimType = TweenAnimation.AnimationType.Scale,
    EasingFunc = Easing.CircIn,
    Tr = this.gameObject.transform,
    ScaleFrom = this.gameObject.transform.localScale,
    ScaleTo = originalScale,
    Duration = BOUNCE_UP_DURATION,
  });
}
}
} // namespace MT
