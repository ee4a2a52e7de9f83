/*
 * Node in a trade category tree. It has a fixed name, an editable display label that ToString
 * returns, and a sub-category list created on first use.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class TradeCategory {

	List<TradeCategory> _subCategory;
	
	public TradeCategory(string name, string display){
		Name = name;
		Display = display;
	}

	public TradeCategory(string name, string display, List<TradeCategory> sub){
		Name = name;
		Display = display;
		if(sub != null) {
			// Each child is copied as a new leaf with only its name and display. Grandchildren are
			// dropped, and later changes to the source list do not reach this node.
			_subCategory = new List<TradeCategory>(from s in sub select new TradeCategory(s.Name, s.Display));
		}
	}

	public string Name { get; private set; }

	public string Display { get; set; }

	public override string ToString ()
	{
		return Display;
	}

	public void AddSubTradeCategory(string name, string display) {
		if(_subCategory == null) {
			_subCategory = new List<TradeCategory>();
		}
		_subCategory.Add(new TradeCategory(name, display));
	}

	/// <summary>
	/// Throws when no sub-category has been added or when idx is out of range.
	/// </summary>
	public TradeCategory GetSubTradeCategoryAtIndex (int idx) {
		return _subCategory[idx];
	}

	/// <summary>
	/// Returns the internal list itself, or null if none was added. IsEmptySubCategory treats null
	/// and empty the same.
	/// </summary>
	public List<TradeCategory> GetSubTradeCategors() {
		return _subCategory;
	}

	public bool IsEmptySubCategory() {
		if(_subCategory == null) {
			return true;
		} else if (_subCategory.Count <= 0) {
			return true;
		}
		return false;
	}
}
