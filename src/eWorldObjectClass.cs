/// <summary>
/// World object classes, each a different single bit from 0x1 to 0x200. Because no two share a bit,
/// several can be combined with bitwise OR and tested separately with AND.
/// </summary>
public enum eWorldObjectClass
{
	eWorldObjectClass_WorldObject = 0x00000001,
	eWorldObjectClass_Road = 0x00000002,
	eWorldObjectClass_Building = 0x00000004,
	eWorldObjectClass_Hittable = 0x00000008,
	eWorldObjectClass_Tree = 0x00000010,
	eWorldObjectClass_Moveable = 0x00000020,
	eWorldObjectClass_Persona = 0x00000040,
	eWorldObjectClass_Zombie = 0x00000080,
	eWorldObjectClass_Player = 0x00000100,
	eWorldObjectClass_Gun = 0x00000200
}
