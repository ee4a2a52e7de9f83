/*
 * Holds one chat display line built from a tick count, with its clock text formatted once at
 * construction.
 */
using System.Collections.Generic;
using UnityEngine;

public struct SMessage {

	/// <summary>
	/// Message, name and tooltips default to null and isGameMember to false, so a system line needs
	/// only tick and type.
	/// </summary>
	public SMessage(long tick, Types type, string message = null, string name = null, bool isGameMember = false, List<KeyValuePair<string, string>> itemToolTips = null) {
		Name = name;
		Type = type;
		Message = message;
		// The ticks are read as UTC before Utils.GetAmPm formats them. A tick outside DateTime's
		// range makes the constructor throw.
		StrTime = Utils.GetAmPm(new System.DateTime(tick, System.DateTimeKind.Utc));
		Tick = tick;
		IsGameMember = isGameMember;
		ItemToolTip = itemToolTips;
	}

	public string Name { get; set; }

	public string Message { get; set; }

	public string StrTime { get; set; }

	/// <summary>
	/// StrMillisecond is not set by the constructor.
	/// </summary>
	public string StrMillisecond { get; set; }

	public Types Type { get; set; }

	public bool IsGameMember { get; set; }

	public long Tick { get; set; }

	public List<KeyValuePair<string, string>> ItemToolTip { get; set;}
	
	public enum Types : byte
	{
		MY = 0,
		OUTHER = 1,
		SYSTEM = 2,
		GET_IN = 3,
		GET_OUT = 4,
		NOTICE = 5,
		ERROR = 6,
		CONNECTION_DATE = 7
	}

	/// <summary>
	/// Equality compares all fields, including the tooltip list by reference.
	/// </summary>
	public override bool Equals(object obj)
	{
		return base.Equals(obj);
	}
	
	public override int GetHashCode() 
	{ 
		return base.GetHashCode();
	}
	
	public static bool operator==(SMessage s1, SMessage s2){
		return s1.Equals(s2);
	}
	
	public static bool operator!=(SMessage s1, SMessage s2){
		return !s1.Equals(s2);
	}
}
