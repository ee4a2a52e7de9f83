/*
 * Price records for traded items plus a list holder for them. ItemPrice keeps low, high and
 * average prices, formats them for display with fallbacks for unset values, and derives the item
 * class key with or without its attribute part.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

public class ItemPrice
{
    public ItemPrice(double lowPrice, double highPrice, string itemclass, string itemAttribute, double avgprice = 0)
    {
        LowestPrice = lowPrice;
        HighPrice = highPrice;
        ItemClass = itemclass;
        AvgPrice = avgprice;
        ItemAttribute = itemAttribute;
    }

    public double LowestPrice { get; private set; }
    public double HighPrice { get; private set; }
    public string ItemClass { get; private set; }
    public double AvgPrice { get; private set; }
    public string ItemAttribute { get; private set; }

    /// <summary>
    /// Removes every bracketed segment, so "Sword[str:3]" becomes "Sword"; text without brackets
    /// comes back unchanged.
    /// </summary>
    public string OrignalItemClass
    {
        get
        {
            return Regex.Replace(ItemClass, @"\[[^\]]*\]", string.Empty);
        }
    }

    public string SortedAttribute
    {
        get
        {
            // Copying into a SortedDictionary orders attributes by key, so the same attributes
            // give the same string whatever their input order; e.g. keys b:"2" and a:"1" yield
            // ItemClass followed by [1,2], with quotes stripped from values.
            var dic = new SortedDictionary<string,string>(TradeItem.GetAttributeKeyValues(ItemAttribute));
            StringBuilder sb = new StringBuilder();
            foreach(var item in dic)
            {
                sb.AppendFormat("{0},", item.Value.Replace("\"", string.Empty));
            }

            // Drops the trailing comma; with no attributes the brackets stay empty.
            if (sb.Length > 0)
                sb.Length -= 1;
            return string.Format("{0}[{1}]", ItemClass, sb.ToString());
        }
    }

    public string AvgPriceToString()
    {
        if (AvgPrice > 0)
            return Convert.ToString(AvgPrice);

        return "0";
    }

    /// <summary>
    /// Zero or negative prices count as unknown and show the localized dontknow text, while
    /// AvgPriceToString falls back to "0" instead.
    /// </summary>
    public string LowPriceToString()
    {
        if (LowestPrice > 0)
            return Convert.ToString(LowestPrice);
        return Localization.Get("dontknow");
    }

    public string HighPriceToString()
    {
        if (HighPrice > 0)
            return Convert.ToString(HighPrice);
        return Localization.Get("dontknow");
    }


}

public class ItemPrices
{
    List<ItemPrice> _prices;

    public void AddItemPrice(ItemPrice price)
    {
        if (_prices == null)
            _prices = new List<ItemPrice>();

        _prices.Add(price);
    }

    /// <summary>
    /// Returns null until AddItemPrice has been called once, and the live list after that.
    /// </summary>
    public List<ItemPrice> GetItemPrices()
    {
        return _prices;
    }
}
