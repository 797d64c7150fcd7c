/// <summary>
/// How a world object's position and rotation are packed in network messages (NetMsg world object
/// header). Bit 0x10 is the position (clear: full WorldPosition, set: ground based); the low bits
/// the rotation (0 full quaternion, 1 planar yaw, 2 coarse planar yaw, 3 none).
/// </summary>
public enum eNetCompressionFlags
{
	eNetCompressionFlags_FullWP_FullRot = 0x00,
	eNetCompressionFlags_FullWP_PlanarRot = 0x01,
	eNetCompressionFlags_FullWP_PlanarCoarseRot = 0x02,
	eNetCompressionFlags_GroundBased_PlanarRot = 0x11,
	eNetCompressionFlags_GroundBased_PlanarCoarseRot = 0x12,
	eNetCompressionFlags_GroundBased_NoRot = 0x13
}
