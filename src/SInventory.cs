/*
 * Value types for one inventory slot and for a slot paired with a TradeItem. SInventory stores its
 * constructor arguments as they come and parses only the item ID from a string. Both structs
 * compare field by field through ValueType.Equals, and their == and != operators reuse it.
 */
using UnityEngine;

public struct SInventory {
	
	public SInventory(string itemid,int collection, int part, int slot, bool istradeble, bool tradable, int maxdurability, int reduceddurability, string datedesc, bool expiration){
		Collection = collection;
		Part = part;
		Slot = slot;
		// IsTradeable and Tradable are separate flags, set from separate arguments.
		IsTradeable = istradeble;
		Tradable = tradable;
		MaxDurabilityBonus = maxdurability;
		ReducedDurability = reduceddurability;
		ExpireDateDesc = datedesc;
		long l = -1;
		// The -1 seed is overwritten by TryParse. ItemID is assigned only when itemid parses.
		if( long.TryParse(itemid, out l)) {
			ItemID = l;
		}
		IsExpire = expiration;
	}
	
	public int Collection{ get; private set; }
	
	public int Part{ get; private set; }
	
	public int Slot{ get; private set; }
	
	public bool IsTradeable{ get; private set; }

	public bool Tradable{ get; private set; }

	public int MaxDurabilityBonus{ get; private set; }

	public int ReducedDurability{ get; private set; }

	/// <summary>
	/// ItemID is the only property here with a public setter.
	/// </summary>
	public long ItemID{ get; set; }

	public string ExpireDateDesc{ get; private set; }

	public bool IsExpire{ get; private set; }

	public override bool Equals(object obj)
	{
		return base.Equals(obj);
	}
	
	public override int GetHashCode() 
	{ 
		return base.GetHashCode();
	}
	
	public static bool operator==(SInventory s1, SInventory s2){
		return s1.Equals(s2);
	}
	
	public static bool operator!=(SInventory s1, SInventory s2){
		return !s1.Equals(s2);
	}
}

/// <summary>
/// Pairs a TradeItem with its slot. Equality compares both members through ValueType.Equals.
/// </summary>
public struct InventoryBundle {
	
	public InventoryBundle(TradeItem item, SInventory inventory){
		Item = item;
		Inventory = inventory;
	}
	
	public TradeItem Item{ get; private set; }
	
	public SInventory Inventory{ get; private set; }

	public override bool Equals(object obj)
	{
		return base.Equals(obj);
	}
	
	public override int GetHashCode() 
	{ 
		return base.GetHashCode();
	}
	
	public static bool operator==(InventoryBundle s1, InventoryBundle s2){
		return s1.Equals(s2);
	}
	
	public static bool operator!=(InventoryBundle s1, InventoryBundle s2){
		return !s1.Equals(s2);
	}
}
