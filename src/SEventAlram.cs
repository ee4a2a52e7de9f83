/*
 * Groups alarm items under a title and a type. AddItem stamps each item with the group's Type and
 * appends it to a list that is created on first use.
 */
using System.Collections;
using System.Collections.Generic;

public struct SEventAlram {

	List<SEventAlramItem> _Items;

	private Types _type;
	
	public SEventAlram(Types type, string title){
		_type = type;
		_Items = null;
		Title = title;
	}

	public Types Type { get{ return _type; } }

	public string Title{ get; private set; }

	/// <summary>
	/// This is a struct, so the list is created inside whichever copy calls AddItem first. Copies
	/// taken before that keep a null list and see no items.
	/// </summary>
	public SEventAlramItem AddItem(string title, string content, string link, bool finished = false) {
		if (_Items == null) {
			_Items = new List<SEventAlramItem>();
		}
		SEventAlramItem sitem = new SEventAlramItem (title, content, link, Type, finished);
		_Items.Add (sitem);
		return sitem;
	}

	/// <summary>
	/// Empty until an item has been added.
	/// </summary>
	public IEnumerator GetItems() {
		return (_Items ?? new List<SEventAlramItem>()).GetEnumerator();
	}

	public enum Types
	{
		TYPE_1 = 1,
		TYPE_2 = 2
	}

	/// <summary>
	/// Equality compares the fields, so the item list is compared by reference and not by contents.
	/// </summary>
	public override bool Equals(object obj)
	{
		return base.Equals(obj);
	}
	
	public override int GetHashCode() 
	{ 
		return base.GetHashCode();
	}
	
	public static bool operator==(SEventAlram s1, SEventAlram s2){
		return s1.Equals(s2);
	}
	
	public static bool operator!=(SEventAlram s1, SEventAlram s2){
		return !s1.Equals(s2);
	}
}
