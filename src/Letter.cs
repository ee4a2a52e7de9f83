/// <summary>
/// Holds one mail entry built from string fields. The full constructor parses the ID with
/// long.Parse, which throws on null or non-numeric text. It sets IsItem to true unless MailType is
/// TextMail (1) or MarketChargePayMail (4), so types 2 or 7 give true. The short constructor falls
/// back to ID 0 on bad input, fixes Type to Queued and leaves IsItem false.
/// </summary>
public class Letter {

	public Letter(string arrtime, string mailid, byte mailtype, string psttime, string title, string toname, string fromname, Types lettertype) {
		ArriveTime = arrtime;
		MailID = long.Parse(mailid);
		MailType = mailtype;
		PostedTime = psttime;
		Title = title;
		ToName = toname;
		FromName = fromname;
		Type = lettertype;
		if (MailType == (byte)MailTypes.TextMail || MailType == (byte)MailTypes.MarketChargePayMail) {
			IsItem = false;
		} else {
			IsItem = true;
		}
	}

	public Letter(string mailid, string title, string toname, string fromname) {
		long mid = 0;
		long.TryParse(mailid, out mid);
		MailID = mid;
		Title = title;
		ToName = toname;
		FromName = fromname;
		Type = Types.Queued;
	}

	public string ArriveTime { get; private set; }

	public long MailID { get; private set; }

	public long ToCID { get; private set; }

	public byte MailType { get; private set; }

	public string PostedTime { get; private set; }

	public string Title { get; private set; }

	public string ToName { get; private set; }

	public string FromName { get; private set; }

	public Types Type { get; private set; }

	public bool IsItem { get; private set; }

	public enum MailTypes : byte
	{
		TextMail = 1,
		ItemMail = 2,
		PayMentItemMail = 3,
		MarketChargePayMail = 4,
		ReturnMail = 5,
		MarketBuyingItemMail = 6,
		SystemItemMail = 7,
		Event = 8
	}

	public enum Types
	{
		Get = 0,
		Sent = 1,
		Queued = 2
	}
}
