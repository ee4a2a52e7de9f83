/*
 * Wraps a JSON node for one character ID; it starts unread.
 */
using SimpleJSON;

public class SEventAlrams {

	public SEventAlrams(long cid, JSONNode node){
		CID = cid;
		Node = node;
		IsRead = false;
	}

	public long CID { get; private set; }

	public JSONNode Node { get; private set; }

	public bool IsRead { get; set; }
}
