/*
 * Selects whether logged metrics use the standard layout or JSON.
 */
namespace Amazon
{
	public enum LogMetricsFormatOption
	{
		Standard = 0,
		JSON = 1
	}
}
