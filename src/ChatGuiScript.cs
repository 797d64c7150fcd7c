/*
 * Keeps a capped, in-memory chat log and draws it as an on-screen overlay with a one-line input
 * box just below it. Incoming messages arrive through the static takeChat, which formats each
 * ChatLine once and stores it on the Singleton set in Awake, so takeChat must not run before
 * Awake. Each frame, Update decides whether the overlay shows and opens input on the Chat key.
 * OnGUI then handles Enter, Escape and Up Arrow, sends typed text as a global chat message, and
 * paints the newest lines from the bottom up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ChatColors
{
	public Color Global;
	public Color Team;
	public Color Local;
	public Color System;
	public Color Error;
	public Color Emote;
	public Color Whisper;
	public Color Officer;
}

public class ChatLine
{
	public eChatChannel chan;          
	public string playerName;        
	public string msg;
	public int teamId;
	/// <summary>
	/// Stamped when the line is built. Update compares the newest line's stamp with fadeTime to
	/// hide the overlay once chat goes quiet.
	/// </summary>
	public float creationTime = Time.time;
	
	public string formattedMsg;
	public ChatLine()
	{
		
	}
	
	/// <summary>
	/// Every channel other than System and Global, Emote and Whisper included, gets the "[Team]"
	/// prefix.
	/// </summary>
	public void calcMsg()
	{
		if(chan == eChatChannel.eChatChannel_System)
		{
			formattedMsg = msg;
		}
		else if(chan == eChatChannel.eChatChannel_Global)
		{
			formattedMsg = "[Global] " + playerName + ": " + msg;
		}
		else
		{
			formattedMsg = "[Team] " + playerName + ": " + msg;
		}
	}
}

public class ChatGuiScript : MonoBehaviour
{
	public static ChatGuiScript Singleton = null;
	 public static void takeChat(eChatChannel chan, string playerName, string msg, int teamId)
	{
		ChatLine line = new ChatLine();
		
		line.chan = chan;
		line.playerName = playerName;        
		line.msg = msg;
		line.teamId = teamId;
		line.calcMsg();
		
		ChatGuiScript.Singleton.chatLines.Add(line);
		// Drops the oldest entries until at most MaxLines remain, so the list keeps only the
		// newest messages.
		while(ChatGuiScript.Singleton.chatLines.Count > ChatGuiScript.Singleton.MaxLines)
		{
			ChatGuiScript.Singleton.chatLines.RemoveAt(0);
		}
	}
	
	[NonSerialized] 
	public bool takeInput = false;
	
	public Texture chatBackground;
	public int OffsetFromBottom = 130;
	public int MaxLines = 100;
	public int DisplayLines = 6;
	public int Height = 100;
	public int Width = 500;
	public int InputHeight = 20;	
	public int MaxCharacters = 150;
	public float fadeTime = 15;
	public ChatColors chatColors = new ChatColors();
	
	public GUIStyle chatTextStyle = new GUIStyle();
	
	List<ChatLine> chatLines = new List<ChatLine>();
	Rect chatWindowRect = new Rect(0, 0, 100, 100);
	Rect messageLine = new Rect(4, 0, 264, 20);
	Rect inputWindowRect = new Rect(0, 0, 100, 100);
	string inputText = string.Empty;
	string lastInputText = string.Empty;
	bool enterHeld = false;    
	GUIContent chatContent = new GUIContent();
	
	
	bool escapeHeld = false;
	bool upArrowHeld = false;

	public bool isShowing
	{
		get
		{
			return takeInput;
		}
	}
	
	bool visible = false;
	
	public void Awake()
	{
		ChatGuiScript.Singleton = this;
	}
	
	void Start()
	{
		MaxLines = Mathf.Clamp( MaxLines, 2, 200);
		// Both rects are placed up from the screen bottom. With a 1080-pixel screen and the
		// default Height 100, InputHeight 20 and OffsetFromBottom 130, the log spans y 830 to 930
		// and the input box spans 930 to 950, just under it. Screen size is read only here.
		chatWindowRect = new Rect( 0, Screen.height - Height - InputHeight - OffsetFromBottom, Width, Height);
		inputWindowRect = new Rect( 0, Screen.height - InputHeight - OffsetFromBottom, Width, InputHeight);
	}
	
	void Update()
	{
		// The overlay shows while typing, or while the newest line is younger than fadeTime
		// seconds, but never in a menu or on the death screen.
		visible = ( !TheDeadLinger.tdl.isInAMenu &&
					(takeInput || (chatLines.Count > 0 && chatLines[chatLines.Count-1].creationTime + fadeTime > Time.time)) &&
					(LocalPlayerManager.p.tdlPlayer == null || (LocalPlayerManager.p.tdlPlayer.shouldShowDeathScreen == false)));
		
		if(TheDeadLinger.tdl.isInAMenu)
		{
			takeInput = false; 
			return;
		}

		if(cInput.GetKeyDown("Chat"))
		{
			takeInput = true;
		}
		
		if (chatLines.Count > MaxLines)
		{
			chatLines.RemoveAt(0);
		}
	}
	
	void OnGUI()
	{                
		if(!visible)
			return;

		if (takeInput)
		{
			Event evt = Event.current;
			
			// The send fires on the first GUI event after Return whose keyCode is something else,
			// so one keypress sends once rather than once per event. The trimmed text is sent only
			// if it is non-empty, and it is then kept for Up Arrow recall. Either way, the box is
			// cleared and closed.
			if (enterHeld)
			{
				if (evt.keyCode != KeyCode.Return)
				{
					enterHeld = false;
					inputText = inputText.Trim();
					if(inputText.Length > 0)
					{
						ChatNetMsg.createChatMsg(eChatChannel.eChatChannel_Global, inputText);
						lastInputText = inputText;
					}
					else
					{
						inputText = string.Empty;
						GUI.FocusControl(string.Empty);
					}
					inputText = string.Empty;
					GUI.FocusControl(string.Empty);
					takeInput = false;
				}
			}
			else if (evt.keyCode == KeyCode.Return)
			{
				enterHeld = true;
			}
			
			if (escapeHeld)
			{
				if (evt.keyCode != KeyCode.Escape)
				{
					escapeHeld = false;
					inputText = string.Empty;
					takeInput = false;
					GUI.FocusControl(string.Empty);
				}
			}
			else if (evt.keyCode == KeyCode.Escape)
			{
				escapeHeld = true;
			}
			
			// Up Arrow refills the box with the last sent text, using the same held-then-released
			// pattern as Enter and Escape.
			if (upArrowHeld)
			{
				if (evt.keyCode != KeyCode.UpArrow)
				{
					upArrowHeld = false;
					inputText = lastInputText;  
					takeInput = true;
				}
			}
			else if (evt.keyCode == KeyCode.UpArrow)
			{
				upArrowHeld = true;                
			}
		}
		
		float backgroundAlpha = .5f;
		if (takeInput)
			backgroundAlpha = .9f;
		Color oldColor = GUI.color;
		GUI.color = new Color(.1f, .1f, .1f, backgroundAlpha);
		GUI.DrawTexture(chatWindowRect, chatBackground, ScaleMode.StretchToFill);
		// Lines stack upward from 5 pixels above the window bottom, newest first. Each line's
		// height comes from CalcHeight at the window width, so wrapped messages take more room.
		messageLine.y = chatWindowRect.y + chatWindowRect.height - 5;
		messageLine.width = chatWindowRect.width - 5;
		for (int i = chatLines.Count - 1; i > -1 ; --i)
		{
			//we must first determine the height out text will use so that text lines up on the bottom
			Color textColor = Color.white;
			if(chatLines[i].chan == eChatChannel.eChatChannel_System)
			{
				textColor = chatColors.System;
			}
			else if(chatLines[i].chan == eChatChannel.eChatChannel_Global)
			{
				textColor = chatColors.Global;
			}
			else if (chatLines[i].chan == eChatChannel.eChatChannel_Emote)
			{
				textColor = chatColors.Emote;
			}
			else if (chatLines[i].chan == eChatChannel.eChatChannel_Error)
			{
				textColor = chatColors.Error;
			}
			else if (chatLines[i].chan == eChatChannel.eChatChannel_Local)
			{
				textColor = chatColors.Local;
			}
			else if (chatLines[i].chan == eChatChannel.eChatChannel_Officer)
			{
				textColor = chatColors.Officer;
			}
			else if (chatLines[i].chan == eChatChannel.eChatChannel_Team)
			{
				textColor = chatColors.Team;
			}
			else if (chatLines[i].chan == eChatChannel.eChatChannel_Whisper)
			{
				textColor = chatColors.Whisper;
			}
			else
			{
				textColor = chatColors.Global;
			}
									  
			// Channel colors may carry any alpha in the inspector, so the text is forced opaque
			// over the translucent background.
			textColor.a = 1.0f;
            chatContent.text = chatLines[i].formattedMsg;
			messageLine.height = chatTextStyle.CalcHeight(chatContent, messageLine.width) + 5;
			messageLine.y -= messageLine.height;
			// A line is drawn only if its top stays inside the window. Once one line fails this
			// test, every older line sits higher and is skipped as well.
			if (messageLine.y - chatWindowRect.y > 0)
			{
				GUI.color = textColor;
				GUI.Label(messageLine, chatContent);
			}
		}
		
		if (takeInput)
		{
			// Naming the field lets the code put keyboard focus on it on each pass while input is
			// open.
			GUI.SetNextControlName("chatinput");
			GUI.color = new Color(1, 1, 1, 1);
			inputText = GUI.TextField(inputWindowRect, inputText);            
			if (takeInput)
				GUI.FocusControl("chatinput");
			else if(GUI.GetNameOfFocusedControl() == "chatinput")
				GUI.FocusControl(string.Empty);
		}
		
		GUI.color = oldColor;        
	}
}
