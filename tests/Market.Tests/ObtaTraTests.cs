/*
 * Tests that JSONObject and JSONArray parse text into nested values that the typed getters can
 * read, and write them back out with the same key order and escaping; one test checks that a
 * comma-decimal culture does not change the output, and the other that truncated text raises
 * JSONException.
 */
using System.Globalization;
using ObtaTra;
using Xunit;

namespace Market.Tests
{
	public class ObtaTraTests
	{
		[Fact]
		public void ParsesTextAndWritesItBackOut()
		{
			JSONObject o = new JSONObject("{\"name\":\"Aria\",\"level\":42,\"tags\":[\"a\",\"b\"],\"guild\":{\"id\":7}}");
			Assert.Equal("Aria", o.getString("name"));
			Assert.Equal(42, o.getInt("level"));
			Assert.Equal("b", o.getJSONArray("tags").getString(1));
			Assert.Equal(7, o.getJSONObject("guild").getInt("id"));
			Assert.Equal("{\"name\":\"Aria\",\"level\":42,\"tags\":[\"a\",\"b\"],\"guild\":{\"id\":7}}", o.ToString());

			// Quotes, backslashes and line breaks are escaped; numbers keep their point under a comma culture.
			JSONObject q = new JSONObject();
			q.put("say \"hi\"", "a\\b\nc");
			q.put("price", 1.5);
			// The current culture is saved here and restored in finally. A failed assertion
			// therefore can't leave the German decimal comma in place for later tests on the same
			// thread.
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal("{\"say \\\"hi\\\"\":\"a\\\\b\\u000ac\",\"price\":1.5}", q.ToString());
				Assert.Equal("[true,1.5]", new JSONArray("[true,1.5]").ToString());
			}
			finally { CultureInfo.CurrentCulture = culture; }
			Assert.Equal("a\\b\nc", new JSONObject(q.ToString()).getString("say \"hi\""));
		}

		[Fact]
		public void BadTextRaisesJSONException()
		{
			Assert.Throws<JSONException>(() => new JSONObject("{\"name\":"));
			Assert.Throws<JSONException>(() => new JSONArray("[1,2"));
		}
	}
}
