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
		}

		[Fact]
		public void BadTextRaisesJSONException()
		{
			Assert.Throws<JSONException>(() => new JSONObject("{\"name\":"));
			Assert.Throws<JSONException>(() => new JSONArray("[1,2"));
		}
	}
}
