/*
 * Base for one step of a scripted town interaction: Type tells which subclass it is, Timing
 * decides whether it joins the previous step or starts a new one, and DoAction plays it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Newtonsoft.Json.Linq;

namespace MT {
  public abstract class TownInteractionAction {
    public enum ActionType {
      Move,
      Animation,
      Speech,
      Direction,
      Camera,
    }

    public enum ActionTiming {
      Sequential,
      Immediate,
    }

    public ActionType           Type;
    public ActionTiming         Timing;
    public float Delay;


    public abstract IEnumerator DoAction();

    public abstract TownInteractionAction Clone();
  }
}
