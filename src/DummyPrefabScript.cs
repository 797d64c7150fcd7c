/*
 * Holds a single inspector-set category string, defaulting to "unset".
 */
using UnityEngine;

public class DummyPrefabScript : MonoBehaviour {

    [Tooltip( "The Entity or Category name to select the netity from." )]
    public string category = "unset";
}
