using System.Collections.Generic;

public struct SEventAlramItem {

	public SEventAlramItem(string title, string content, string link, SEventAlram.Types type, bool finshed = false) {
		Title = title;
		// Removes the first space only. With no space, idx is -1 and the check passes, so
		// Remove(-1, 1) throws.
		int idx = content.IndexOf(' ');
		string sdesc = string.Empty;
		// Content of "A B" becomes "AB"; a trailing space alone, as in "AB ", leaves Content
		// empty.
		if(idx+1 < content.Length) {
			sdesc = content.Remove(idx, 1);
		}
		Content = sdesc ;
		Link = link;
		IsFinished = finshed;
		ItemType = type;
	}

	public bool IsFinished{ get; private set; }

	public string Title{ get; private set; }

	public string Content{ get; private set; }

	public string Link{ get; private set; }

	public SEventAlram.Types ItemType { get; private set; }

	public override bool Equals(object obj)
	{
		return base.Equals(obj);
	}
	
	public override int GetHashCode() 
	{ 
		return base.GetHashCode();
	}
	
	public static bool operator==(SEventAlramItem s1, SEventAlramItem s2){
		return s1.Equals(s2);
	}
	
	public static bool operator!=(SEventAlramItem s1, SEventAlramItem s2){
		return !s1.Equals(s2);
	}
}
