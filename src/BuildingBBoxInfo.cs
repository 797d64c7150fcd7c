using UnityEngine;

  /** buildings have some extra data attached to the prefab, and there is one of these per UEditor copy of the prefab,
   *  from there we get the bbox in WorldPositionUnits as well as some other auxilary info. */
  public class BuildingBBoxInfo : MonoBehaviour {
    /** if the building has a foundation that is not ground with a basement, what is it's height (in FEET) */
    public float[]  FloorSpacing = { 3.0f };
  }  // BuildingBBoxInfo
