/*
 * Describes one trade search: its type, main and sub category, level range, keyword and a JSON
 * detail block. ReassemblyOtion merges a new option with a previous one. For a sub-category search
 * it copies the main category, level range and keyword from the previous option, so only the new
 * sub-category changes.
 */
using SimpleJSON;

public class SearchOption {

	public static readonly string ALL_KEYWORD = "ALL";

	/// <summary>
	/// These statics read Context.Instance when the type is first initialized, so Context.Instance
	/// must be usable before SearchOption is first touched.
	/// </summary>
	public static readonly int DEFALUT_LIST_COUNT = Context.Instance.DefaultTradeListCount;

	public static readonly int DEFALUT_ORDER_COLUMN = Context.Instance.DefalutTradeOrderColumn;

	public static readonly int DEFALUT_ORDER_TYPE = Context.Instance.DefalutTradeOrderType;

	/// <summary>
	/// Order column, order type and list count return fixed values of 2, 1 and 50, separate from
	/// the DEFALUT_ statics.
	/// </summary>
	public int OrderColumn{ get {
			return 2;
		}
	}

	public int OrderType{ get {
			return 1;
		}
	}

	public int ListCount{ get {
			return 50;
		}
	}

	public int MinLevel { get; set; }

	public int MaxLevel { get; set; }

	public string MainCategory { get; set; }
	
	public string SubCategory { get; set; }

	public string SearchKeyword { get; set; }

	public JSONClass DetailOption {get; set; }

	public Types SearchType{ get; private set; }

	public enum Types
	{
		FromMainCategory = 0,
		FromSubCategory = 1,
		FromNormalSearch = 2,
		FromMyTrade = 3,
		FromAdvanceSearch = 4
	}

	public SearchOption(Types type, string category = "", string subcategory = "", int min = 0, int max = 0, string keyword = "", JSONClass detail = null) {
		SearchType = type;
		MainCategory = category;
		SubCategory = subcategory;
		MinLevel = min;
		// A max of 0 or below is replaced by Context.Instance.TradeItemMaxLevel, so max -5 or the
		// default 0 both become that cap.
		if (max <= 0) {
			max = Context.Instance.TradeItemMaxLevel;
		}
		MaxLevel = max;
		SearchKeyword = keyword;
		DetailOption = detail;
	}

	public SearchOption(){ }
	
	// 이전 값 적용
	public void SetExceptSubCategoryAllChanage(ref SearchOption newst, ref SearchOption exis) {
		newst.MainCategory = exis.MainCategory;
		newst.MinLevel = exis.MinLevel;
		newst.MaxLevel = exis.MaxLevel;
		newst.SearchKeyword = exis.SearchKeyword;
	}

	// 값 재정비 ...
	public SearchOption ReassemblyOtion(SearchOption newst, SearchOption exis) {
		// With a null previous option, or for any type other than FromSubCategory, newst comes
		// back unchanged.
		if(exis != null){
			if (newst.SearchType == Types.FromMainCategory) {
				
			}
			else if (newst.SearchType == Types.FromSubCategory) {
				SetExceptSubCategoryAllChanage(ref newst, ref exis);
			}
		}
		return newst;
	}
}
