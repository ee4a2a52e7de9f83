using System.Collections.Generic;

public struct SEventAlramItem {

	public SEventAlramItem(string title, string content, string link, SEventAlram.Types type, bool finished = false) {
		Title = title;
		// Removes the first space only; content with no space is kept as it is.
		int idx = content.IndexOf(' ');
		string sdesc = content;
		// Content of "A B" becomes "AB", and "AB " becomes "AB".
		if(idx >= 0) {
			sdesc = content.Remove(idx, 1);
		}
		Content = sdesc ;
		Link = link;
		IsFinished = finished;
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
