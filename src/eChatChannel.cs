/// <summary>
/// Enumerates eight chat channels numbered 0 to 7, with eChatChannel_Global as the default value.
/// </summary>
public enum eChatChannel {
	eChatChannel_Global,
	eChatChannel_Team,
	eChatChannel_System,
	eChatChannel_Error,
	eChatChannel_Local,
	eChatChannel_Emote,
	eChatChannel_Whisper,
	eChatChannel_Officer
};
