/// <summary>
/// Gold transfer log entry. The sent and after-transfer amounts go through TryParse, so unparsable
/// or out-of-range text becomes 0. LimitRest is not set by the constructor.
/// </summary>
public class SentGoldHistory {

	public SentGoldHistory(int id, string date, string sender, string reciver, string sendgold, string aftergold){
		JournalID = id;
		LogDate = date;
		SenderName = sender;
		ReciverName = reciver;
		long sg = 0;
		long.TryParse(sendgold, out sg);
		SendGoldCount = sg;
		sg = 0;
		long.TryParse(aftergold, out sg);
		AfterGoldCount = sg;
	}

	public int JournalID { get; private set; }

	public string LogDate { get; private set; }

	public string SenderName{ get; private set; }

	public string ReciverName{ get; private set; }

	public long AfterGoldCount { get; private set; }

	public long SendGoldCount  { get; private set; }

	public long LimitRest  { get; private set; }
}
