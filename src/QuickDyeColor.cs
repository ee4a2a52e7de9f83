/*
 * Holds a named dye colour whose value is three dot-separated integers and turns it into colour
 * search detail options.
 */
using System.Collections.Generic;

public class QuickDyeColor{

    public QuickDyeColor(string title, string value)
    {
        ColorTitle = title;
        ColorValue = value;
    }

    public string ColorTitle { get; set; }
    public string ColorValue { get; set; }

    public DyeTypes DyeType { get; set; }


	public enum DyeTypes
	{
		Normal,
		Avatar,
		
	}

    public List<DetailOption> GetColorsDetailoption()
    {

        // Each component is emitted twice: red at COLOR and COLOR+1, green at +2 and +3, blue at
        // +4 and +5. So "10.20.30" gives red 10 at both codes. A value with fewer than three parts
        // throws when indexed.
        string[] values = ColorValue.Split('.');

        return new List<DetailOption>
        {
            new DetailOption("Color1R", string.Empty, (int)OperatorTypes.COLOR, values[0], false),
            new DetailOption("Color1G", string.Empty, (int)OperatorTypes.COLOR + 2, values[1], false),
            new DetailOption("Color1B", string.Empty, (int)OperatorTypes.COLOR + 4, values[2], false),
             new DetailOption("Color1R", string.Empty, (int)OperatorTypes.COLOR + 1, values[0], false),
            new DetailOption("Color1G", string.Empty, (int)OperatorTypes.COLOR + 3, values[1], false),
            new DetailOption("Color1B", string.Empty, (int)OperatorTypes.COLOR + 5, values[2], false),
        };
    }

}
