/// <summary>
/// Mutable talk-message value with sender, receiver, server, character ID, ticks, send and read
/// flags, and a grouping CID. Types values are not contiguous (1, 2, 11, 12, 21, 22, 99). Equality
/// compares all fields through ValueType.Equals, which == and != reuse.
/// </summary>
public struct STalk {

	public RequestTagets Target { get; set; }

	public Types Type { get; set; }
	
	public string MessageID { get; set; }

	public string ServerName { get; set; }
	
	public string FromName { get; set; }

	public string ToName { get; set; }

	public string Message { get; set; }

	public long Ticks { get; set; }

	public long CID { get; set; }

	public bool IsSend { get; set; }

	public bool IsLocalRead { get; set; }

	public bool IsServerRead { get; set; }

	public long SortGroupCID { get; set; }

	public enum RequestTagets
	{
		MY = 0,
		OUTHER = 1
	}

	public enum Types
	{
		GameSend = 1,
		AppSend = 2,
		Offline = 11,
		Read = 12,
		Receive = 21,
		Check = 22,
		Debug = 99
	}

	public enum RequestTypes
	{
		SEND  = 0,
		GET = 1
	}

	public override bool Equals(object obj)
	{
		return base.Equals(obj);
	}
	
	public override int GetHashCode() 
	{ 
		return base.GetHashCode();
	}
	
	public static bool operator==(STalk s1, STalk s2){
		return s1.Equals(s2);
	}
	
	public static bool operator!=(STalk s1, STalk s2){
		return !s1.Equals(s2);
	}
}
