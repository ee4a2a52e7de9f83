/// <summary>
/// Mutable notice record. The three-argument constructor sets only title, link and category, so
/// OpenDate and CName stay null and CType stays 0; the longer one chains to it and fills those.
/// </summary>
public class Notice {

	public Notice (string title, string link, string category) {
		Title = title;
		Link = link;
		Category = category;
	}

	public Notice (string title, string link, string category, string opendate, string cname, byte ctype) 
		: this(title, link, category) {
		OpenDate = opendate;
		CName = cname;
		CType = ctype;
	}
	
	public string Title { get; set; }
	
	public string Link { get; set; }

	public string Category { get; set; }

	public string OpenDate { get; set; }

	public string CName { get; set; }

	public byte CType { get; set; }
}
