/// <summary>
/// Detail-search operator codes, as the server sends them in DetailOption.OperatorType.
/// </summary>
public enum OperatorTypes
{
	/// <summary>
	/// Base of the six colour-range codes: COLOR+0..+5 are R, G, B low and high bounds (10 to 15, as
	/// QuickDyeColor sends them).
	/// </summary>
	COLOR = 10,
}
