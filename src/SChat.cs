/*
 * Mutable chat event value holding a ReceiveCode status, message text, character and guild names,
 * and member names as single strings and as lists. The Has* checks treat null and empty strings
 * alike, and count a list as present only when it is non-null with at least one entry.
 */
using System.Collections.Generic;

public struct SChat {

	private bool _isRead;

	public bool IsRead {
		get { return _isRead; }
		set { _isRead = value; }
	}

	public ReceiveCode Status { get; set; }

	public string Message { get; set; }

	public string CharacterName { get; set; }

	public string GuildName { get; set; }

	public List<string> GameMembers { get; set; }

	public List<string> AppMembers { get; set; }

	public string AppMember { get; set; }

	public string GameMember { get; set; }

	public long Tick { get; set; }

	public bool HasChatacterName { get { return !string.IsNullOrEmpty(CharacterName); } }

	public bool HasMessage { get { return !string.IsNullOrEmpty(Message); } }

	public bool HasGuild { get { return !string.IsNullOrEmpty(GuildName); } }

	public bool HasAppMember { get { return !string.IsNullOrEmpty(AppMember); } }

	public bool HasGameMember { get { return !string.IsNullOrEmpty(GameMember); } }

	public bool HasAppMembers { get { return AppMembers != null && AppMembers.Count > 0; } }

	public bool HasGameMembers { get { return GameMembers != null && GameMembers.Count > 0; } }

	/// <summary>
	/// ValueType.Equals compares every field of the struct. The list fields compare by reference,
	/// so two chats with equal but separate member lists are unequal.
	/// </summary>
	public override bool Equals(object obj)
	{
		return base.Equals(obj);
	}
	
	public override int GetHashCode() 
	{ 
		return base.GetHashCode();
	}
	
	/// <summary>
	/// Both operators go through that field-by-field Equals, so two copies of the same value
	/// compare equal.
	/// </summary>
	public static bool operator==(SChat s1, SChat s2){
		return s1.Equals(s2);
	}
	
	public static bool operator!=(SChat s1, SChat s2){
		return !s1.Equals(s2);
	}

	/// <summary>
	/// The values are not contiguous: after 1 to 7 they jump to 21, 31 and 41, so a cast from an
	/// arbitrary byte may give an undefined member.
	/// </summary>
	public enum ReceiveCode : byte
	{
		MESSAGE_CONNECTED = 1,
		MESSAGE_NOTICE = 2,
		MESSAGE_JOIN = 3,
		MESSAGE_LEAVE = 4,
		MESSAGE_DISCONNECTED = 5,
		MESSAGE_JOINFAIL = 6,
		MESSAGE_UNCONNECTION = 7,
		MESSAGE_CHAT = 21,
		MESSAGE_ERROR = 31,
		MESSAGE_DEBUG = 41
	}
}
