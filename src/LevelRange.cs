/// <summary>
/// Pairs a minimum and maximum level with a display title, with no bounds check.
/// </summary>
public class LevelRange {

	public LevelRange(int min, int max, string title){
		Minlevel = min;
		MaxLevel = max;
		Title = title;
	}

	public int Minlevel{ get; private set; }

	public int MaxLevel{ get; private set;}

	public string Title{ get; private set; }
}
