/// <summary>
/// Lists the kinds of network message, numbered from 1 so that no message id is 0. Each later
/// member is one more than the one before it, so inserting or reordering a member shifts every id
/// after it. eNetMsgId_Count is 28, one past the last id, 27.
/// </summary>
public enum eNetMsgId
{
	eNetMsgId_CreateWorldObjectNetMsg = 1,
	eNetMsgId_LoginNetMsg,
	eNetMsgId_LoginAckNetMsg,
	eNetMsgId_SpiralNetMsg,
	eNetMsgId_PlayerUpdateNetMsg,
	eNetMsgId_VocabularyNetMsg,
	eNetMsgId_InventoryNetMsg,
	eNetMsgId_DeleteWorldObjectNetMsg,
	eNetMsgId_DoorUpdateNetMsg,
	eNetMsgId_AudioEventNetMsg,
	eNetMsgId_ChatNetMsg,
	eNetMsgId_JoinNetMsg,
	eNetMsgId_KickNetMsg,
	eNetMsgId_LeaveNetMsg,
	eNetMsgId_ObjectUpdateNetMsg,
	eNetMsgId_OwnershipNetMsg,
	eNetMsgId_ServerCommandNetMsg,
	eNetMsgId_TakeDamageNetMsg,
	eNetMsgId_TreeChopNetMsg,
	eNetMsgId_WeatherUpdateNetMsg,
	eNetMsgId_WorldFarContentChunkNetMsg,
	eNetMsgId_WorldNearContentChunkNetMsg,
	eNetMsgId_ZombieUpdateNetMsg,
	eNetMsgId_WorldTerrainChunkNetMsg,
	eNetMsgId_NailInPlaceNetMsg,
	eNetMsgId_ChangeBlockInterestNetMsg,
	eNetMsgId_WindowBreakNetMsg,
	eNetMsgId_Count
};
