/*
 * Builds a megaphone entry from raw fields and tolerates bad input: unparsable IDs become 0.
 */
using System.Collections.Generic;

public class MegaPhone {

	public MegaPhone (string name, string cid, string content, double regDateTicks, string rid) {
		// A new instance always has a null list here, so a fresh list is created and handed to
		// Utils.CheckHeroesMMLTag with the content.
		if (ItemToolTips == null) {
			ItemToolTips = new List<KeyValuePair<string, string>>();
		}
		CharName = name;
		long cidValue = 0;
		long.TryParse(cid, out cidValue);
		CID = cidValue;
		Content = Utils.CheckHeroesMMLTag(content, ItemToolTips, "[000000]");
		IsEmoticon = Utils.IsEmoticon (Content);
		// The double is truncated to whole ticks. Zero or negative leaves RegDate at
		// DateTime.MinValue.
		long regTicks = (long)regDateTicks;
		System.DateTime sDate = System.DateTime.MinValue;
		if (regTicks > 0) {
			sDate = new System.DateTime(regTicks);
		}
		RegDate = sDate;
		long ridValue = 0;
		long.TryParse(rid, out ridValue);
		RID = ridValue;
	}

	public string CharName { get; private set; }
	
	public long CID { get; private set; }
	
	public string Content { get; private set; }
	
	public System.DateTime RegDate { get; private set; }
	
	public long RID { get; private set; }

	public bool IsEmoticon { get; private set; }

	public List<KeyValuePair<string, string>> ItemToolTips { get; private set; }
	
}
