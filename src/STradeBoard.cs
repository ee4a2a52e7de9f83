/// <summary>
/// Immutable trade-board post summary taken straight from constructor arguments: board and post
/// numbers, category name and number, comment count, creation date string, title, server code,
/// author name with an int CID, and a link. Nothing is parsed or checked.
/// </summary>
public class STradeBoard {

	public STradeBoard(int bbsno, int postno, string category, int commentcnt, string date, string title, int scode, string charname, int cid, string link, int cno) {
		BBSNo = bbsno;
		PostNo = postno;
		CategoryName = category;
		CommentCount = commentcnt;
		CreateDate = date;
		Title = title;
		ServerCode = scode;
		CharacterName = charname;
		CID = cid;
		Link = link;
		CategoryNo = cno;
	}

	public int BBSNo { get; private set; }

	public int PostNo{ get; private set; }

	public string CategoryName{ get; private set; }

	public int CommentCount{ get; private set; }

	public string CreateDate{ get; private set; }

	public string Title{ get; private set; }

	public int ServerCode{ get; private set; }

	public string CharacterName{ get; private set; }

	public int CID{ get; private set; }

	public string Link{ get; private set; }

	public int CategoryNo { get; private set; }
}
