/*
 * Holds a named item attribute code with the two float values f and fHi, set by the constructor.
 */
using UnityEngine;

public class LootAttribute {
    public string name;
    public eItemAttributeCode code;
    public float f;
    public float fHi;

    public LootAttribute(string name, float f, float fHi, eItemAttributeCode c) {
        this.name = name;
        this.f = f;
        this.fHi = fHi;
        code = c;
    }
}
