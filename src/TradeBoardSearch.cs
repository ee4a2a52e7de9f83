/*
 * Mutable trade-board search request: board type (byte codes 43 and 44), search field and word.
 */
using UnityEngine;

public class TradeBoardSearch {

	public TradeBoardSearch(){}

	public enum Types : byte
	{
		SELL = 43,
		BUY = 44
	}

	public enum SearchTypes : byte
	{
		TITLE = 1,
		WIRTEOR = 2
	}

	public Types BoardType{ get; set; }

	public SearchTypes SearchType{ get; set; }

	public string SearchWord{ get; set; }
}
