/// <summary>
/// Holds a category name and its byte identifier; neither can change after construction.
/// </summary>
public class NoticeCategory {

	public NoticeCategory(string name, byte id){
		Name = name;
		ID = id;
	}

	public string Name{ get; private set; }

	public byte ID{ get; private set; }
}
