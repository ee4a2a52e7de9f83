/*
 * Holds one trade listing's item data and builds it from the server's JSON. ParserTradeItem reads
 * the "detailStat" and "optionalStat" nodes of an item node. When "optionalStat" has children it
 * fills the full set of stats, enchants, combinations, set stats, gem slots and ability; otherwise
 * it fills only the basic detail fields. AttributeEx keeps raw "KEY:value,..." text, which
 * GetAttributeKeyValues splits into a map that ItemClassAttributeEx and GetEmbeddedAttributeEx
 * format into strings. Equals and the == and != operators all go through ValueType.Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SimpleJSON;
using UnityEngine;

public struct TradeItem
{
    #region 드림파인더 아이템 옵션 정의 

    /// <summary>
    /// EmbeddedItemClass and EmbeddedItemAttribute are keys looked up in the map that
    /// GetAttributeKeyValues builds from AttributeEx.
    /// </summary>
    public const string EmbeddedItemClass = "EMD_CLASS";
    public const string EmbeddedItemAttribute = "EMD_ATTR";
    public const string EmbeddedItemAttributeEx = "EMD_ATTR_EX_";

    #endregion

    #region 필드
    /// <summary>
    /// Raised by one for a named suffix enchant and by one for a named prefix enchant in
    /// ParserTradeItem, so a parsed item has a value from 0 to 2.
    /// </summary>
    public int SortLevel { get; set; }

    #region NXDF ITEM_INFO 에 있는 필드 
    public Itemcontainer ItemContainer { get; set; }


    public bool IsCombineItem { get; set; }


    #region 드림파인더 아이템 Detail DATA
    public long TID { get; set; }
    public long CloseDate { get; set; }
    public int RequiredLevel { get; set; }
    public int QUALITY { get; set; }
    public int ItemCount { get; set; }
    public long ItemPrice { get; set; }
    public string CharacterName { get; set; }
    public string ItemColor { get; set; }
    public int MaxDurability { get; set; }
    public string SpiritInjection { get; set; }
    public int SpiritInjectionValue { get; set; }
    public string CategoryLocal { get; set; }
    public string StoreSellPrice { get; set; }
    public string ClassRestriction { get; set; }
    public string RequiredLevelDesc { get; set; }
    public string QulaityCreator { get; set; }
    public string QequiredSkill { get; set; }
    public string EnchantMaxLevel { get; set; }
    public string QulityMaxLevel { get; set; }
    public string Weight { get; set; }
    public string TotalStat { get; set; }
    public int Antibind { get; set; }
    public int MaxAntibind { get; set; }
    public int Enchance { get; set; }
    public string ItemDesc { get; set; }

    public string DyeColor { get; set; }

    public string EnhanceMaxLevel { get; set; }

    public string ItemColorCMYK { get; set; }

    public string ItemDetailDesc { get; set; }

    public string SKillEnhanceDesc { get; set; }

    public string SkillEnhanceRank { get; set; }

    public string ItemRarity { get; set; }

    public string IconColorRGB { get; set; }

    public string RequiredSkill { get; set; }

    public string AttributeEx { get; set; }

    public string EnchantConstraint { get; set; }

    public byte TradeRestirction { get; set; }

    public bool ItemLocked { get; set; }



    #region 전체 옵션 O
    public ItemOptional.Enchant Prefix { get; set; }               // 인첸트 
    public ItemOptional.Enchant Suffix { get; set; }               // 인첸트 

    public ItemOptional.Growth ItemGrowth { get; set; }        // 성장 

    public List<ItemOptional.GemInfo> GemInfos { get; set; }

    public List<string> SetItems { get; set; }                         // 세트 스탯

    public List<ItemOptional.Combination> Combinations { get; set; }   // 조화

    public ItemOptional.Ability Abilitys { get; set; }                 // 조화 

    #endregion



    #endregion

    public bool IsEmbeddedItem { get; set; }

    public byte Expirable { get; set; }

    public byte Tradable { get; set; }

    public string ExpirableDesc { get; set; }


    #endregion


    #endregion

    #region

    /// <summary>
    /// Builds a key from the item class plus its sorted extra attributes. For AttributeEx
    /// "EMD_CLASS:c,ANTIBIND:0,COLOR:red", the class becomes "c", ANTIBIND is dropped because it is
    /// 0, and the result is "c[COLOR:red]". When no attributes remain, only the class is returned.
    /// Regex.Matches throws on null, so AttributeEx must already be set; both parser branches set
    /// it.
    /// </summary>
    public string ItemClassAttributeEx
    {
        get
        {
            Dictionary<string, string> attrKeyAndValues = GetAttributeKeyValues(this.AttributeEx);

            string itemClass = this.ItemContainer.ItemClass;
            // An embedded class replaces the container's class and is then removed, so it does not
            // also appear inside the brackets.
            if (attrKeyAndValues.ContainsKey(EmbeddedItemClass))
            {
                itemClass = attrKeyAndValues[EmbeddedItemClass];
                attrKeyAndValues.Remove(EmbeddedItemClass);
            }

            // An ANTIBIND of exactly "0" is treated as absent; any other value stays in the key.
            if (attrKeyAndValues.ContainsKey("ANTIBIND") && attrKeyAndValues["ANTIBIND"] == "0")
            {
                attrKeyAndValues.Remove("ANTIBIND");
            }

            if (attrKeyAndValues.Count > 0)
            {


                // Sorted with the default string comparer, so the same attributes always produce
                // the same key, whatever order they had in the source text.
                var sortedItemClassAttrDict = new SortedDictionary<string, string>(attrKeyAndValues);


                var sb = new StringBuilder();
                foreach (var item in sortedItemClassAttrDict)
                {
                    // Double quotes are stripped from each value, and every pair ends with a
                    // comma.
                    sb.AppendFormat("{0}:{1},", item.Key, item.Value.Replace("\"", string.Empty));
                }

                // Removes the trailing comma; this is reached only when at least one pair was
                // appended.
                sb.Length = sb.Length - 1;

                return string.Format("{0}[{1}]", itemClass, sb.ToString());
            }

            return itemClass;
        }
    }

    #endregion

    #region 함수
    /// <summary>
    /// ValueType.Equals compares field by field, including every auto-property's backing field.
    /// Reference-typed members such as the lists are compared with their own Equals, which for
    /// List&lt;T&gt; means by reference. Two separately parsed copies of one item therefore differ
    /// once their lists are non-null.
    /// </summary>
    public override bool Equals(object obj)
    {
        return base.Equals(obj);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    #endregion

    #region 스태틱 함수

    public static TradeItem ParserTradeItem(JSONNode itemNode)
    {
        TradeItem ti = new TradeItem();

        JSONNode optionalStatNode = itemNode["optionalStat"];
        JSONNode optionalDetailNode = itemNode["detailStat"];  //세부 정보 젋은 노드

        // A non-empty "optionalStat" selects the full parse; an empty one selects the basic parse
        // in the else branch.
        if (optionalStatNode.Childs.Count() > 0)
        {
            // long.Parse throws FormatException or OverflowException when TID, ItemPrice or
            // CloseDate is not numeric text that fits in a long.
            ti.TID = long.Parse(optionalDetailNode["TID"].Value);
            ti.ItemContainer = new Itemcontainer(
                    optionalDetailNode["ItemClass"].Value,
                    optionalDetailNode["ItemName"].Value,
                    optionalDetailNode["Icon"].Value,
                    optionalDetailNode["OriginalItemName"].Value
                    );

            ti.RequiredLevel = optionalDetailNode["RequiredLevel"].AsInt;

            ti.QUALITY = optionalDetailNode["QUALITY"].AsInt;
            ti.ItemPrice = long.Parse(optionalDetailNode["ItemPrice"].Value);
            ti.CharacterName = optionalDetailNode["CharacterName"].Value;
            ti.ItemCount = optionalDetailNode["ItemCount"].AsInt;
            ti.CloseDate = long.Parse(optionalDetailNode["CloseDate"].Value);
            ti.ItemColor = optionalDetailNode["ItemColor"].Value;
            ti.MaxDurability = optionalDetailNode["MaxDurability"].AsInt;
            ti.SpiritInjection = optionalStatNode["SPIRIT_INJECTION"].Value;
            ti.SpiritInjectionValue = optionalStatNode["SPIRIT_INJECTION_VALUE"].AsInt;
            ti.CategoryLocal = optionalStatNode["CategoryLocal"].Value;
            ti.StoreSellPrice = optionalDetailNode["SellPrice"].Value;
            ti.ClassRestriction = optionalStatNode["ClassRestricion"].Value;
            ti.RequiredLevelDesc = optionalStatNode["RequiredLevelDesc"].Value;
            ti.QulaityCreator = optionalStatNode["QUALITY_Creator"].Value;
            ti.RequiredSkill = optionalStatNode["RequiredSkill"].Value;
            ti.EnchantMaxLevel = optionalStatNode["EnchantMaxLevel"].Value;
            ti.QulityMaxLevel = optionalStatNode["QualityMaxLevel"].Value;
            ti.Weight = optionalStatNode["Weight"].Value;
            ti.EnchantConstraint = optionalStatNode["EnchantConstraintDesc"].Value;
            ti.ItemLocked = optionalStatNode["UnLockState"].AsBool;
            ti.TotalStat = optionalStatNode["TOTAL_STAT"].Value;
            ti.Antibind = optionalStatNode["ANTIBIND"].AsInt;

            ti.MaxAntibind = optionalStatNode["MAX_ANTIBIND"].AsInt;

            ti.Enchance = optionalStatNode["ENHANCE"].AsInt;

            ti.ItemDesc = optionalStatNode["ItemDesc"].Value;
            ti.DyeColor = optionalStatNode["DYE_COLOR"].Value;
            ti.EnhanceMaxLevel = optionalStatNode["EnhanceMaxLevel"].Value;
            ti.ItemColorCMYK = optionalDetailNode["IconColorCMYK"].Value;
            ti.ItemDetailDesc = optionalDetailNode["ItemDetailDesc"].Value;
            ti.SKillEnhanceDesc = optionalStatNode["SkillEnhanceDesc"].Value;
            ti.SkillEnhanceRank = optionalStatNode["SkillEnhanceRank"].Value;
            ti.ItemRarity = optionalDetailNode["ItemRarity"].Value;
            ti.IconColorRGB = optionalDetailNode["IconColorRGB"].Value;

            ti.AttributeEx = optionalDetailNode["AttributeEX"].Value;
            ti.IsEmbeddedItem = optionalDetailNode["isEmbeddedItem"].AsBool;

            // These color values are logged only in development builds.
            if (Debug.isDebugBuild)
            {
                Debug.Log("#####->>>>>>" + ti.ItemColor);
                Debug.Log("#####->>>>>>" + ti.DyeColor);
                Debug.Log("#####->>>>>>" + ti.ItemColorCMYK);
                Debug.Log("#####->>>>>>" + ti.IconColorRGB);
            }
            // The (byte) cast keeps only the low 8 bits in an unchecked context, so 300 would
            // become 44.
            ti.TradeRestirction = (byte)optionalStatNode["TradeRestirction"].AsInt;

            ti.ItemGrowth = new ItemOptional.Growth((string)optionalStatNode["GrowthLimit"],   //성장 최대치
                                                optionalStatNode["GrowthDecrease"].Value,
                                                optionalStatNode["GrowthOriginalStat"].Value,
                                                optionalStatNode["GrowthDesc"].Value,
                                                optionalStatNode["GrowthTotStat"].Value
                                                );

            #region 침식된 이유는 옵션에 데이터가 있지만 인첸트 에 데이터가 없음. (유리하게 건질 수 있음 ?)

            JSONNode suffixNode = optionalStatNode["SUFFIX"];
            JSONNode prefixNode = optionalStatNode["PREFIX"];

            // DoParserEnchant returns null for an empty node, so an item without that enchant
            // leaves Suffix or Prefix null and does not raise SortLevel.
            ti.Suffix = DoParserEnchant(suffixNode);

            if (ti.Suffix != null && !string.IsNullOrEmpty(ti.Suffix.Name)) ti.SortLevel += 1;

            ti.Prefix = DoParserEnchant(prefixNode);

            if (ti.Prefix != null && !string.IsNullOrEmpty(ti.Prefix.Name)) ti.SortLevel += 1;

            #endregion

            #region 무작위 조화

            List<ItemOptional.Combination> combinations = new List<ItemOptional.Combination>();
            var combinationArray = optionalStatNode["COMBINATION"].AsArray;



            // AsArray is checked for null so that a missing or non-array "COMBINATION" leaves an
            // empty list rather than failing.
            if (combinationArray != null)
            {
                int combinationCount = combinationArray.Count;
                for (int j = 0; j < combinationCount; j++)
                {
                    JSONNode combinationNode = combinationArray[j];

                    var combination = new ItemOptional.Combination(combinationNode["SlotIndoex"].AsInt,
                                                                   combinationNode["Name"].Value,
                                                                   combinationNode["COMBINATION_STAT"].Value
                                                                   );
                    // Ability is set only when the node has children; otherwise the combination
                    // keeps whatever its constructor gave it.
                    JSONNode abilityNode = combinationNode["Ability"];
                    if (abilityNode != null)
                    {
                        if (abilityNode.Childs.Count() > 0)
                        {
                            combination.Ability = new ItemOptional.Ability(abilityNode["AbilityName"].Value,
                                    abilityNode["AbilityDesc"].Value
                                    );
                        }
                    }

                    combinations.Add(combination);
                }
            }
            // In the full branch Combinations, SetItems and GemInfos are always non-null lists,
            // possibly empty; the basic branch never assigns them, so they stay null there.
            ti.Combinations = combinations;

            #endregion

            #region 세트옵션

            List<string> setItemUpgradeStat = new List<string>();
            var setItemStat = optionalStatNode["SETITEM_STAT"].AsArray;
            if (setItemStat != null)
            {
                int setItemStatCount = setItemStat.Count;
                for (int i = 0; i < setItemStatCount; i++)
                {
                    // Each array element's text is kept in array order.
                    setItemUpgradeStat.Add(setItemStat[i].Value);
                }
            }
            ti.SetItems = setItemUpgradeStat;

            #endregion

            #region 보석인지 ?

            List<ItemOptional.GemInfo> gemInfos = new List<ItemOptional.GemInfo>();
            var gemStonInfoJsonArr = optionalStatNode["GEMSTONEINFO"].AsArray;

            if (gemStonInfoJsonArr != null)
            {
                int gemInfoArrCount = gemStonInfoJsonArr.Count;
                for (int idx = 0; idx < gemInfoArrCount; idx++)
                {
                    JSONNode jsonChildNode = gemStonInfoJsonArr[idx];
                    ItemOptional.GemInfo gemInfo = null;
                    bool gemStoneSlotEnable = jsonChildNode["Enable"].AsBool;
                    // An enabled slot keeps only the description, while a disabled slot keeps the
                    // stat and the name. One GemInfo is added per array element, in order.
                    if (gemStoneSlotEnable == true)
                    {
                        gemInfo = new ItemOptional.GemInfo(gemStoneSlotEnable,
                                                           string.Empty,
                                                           jsonChildNode["GEMSTONE_DESC"].Value,
                                                           string.Empty
                                                           );
                    }
                    else
                    {
                        gemInfo = new ItemOptional.GemInfo(gemStoneSlotEnable,
                                                           jsonChildNode["GemStone_Stat"].Value,
                                                           string.Empty,
                                                           jsonChildNode["GEMSTONE_NAME"].Value
                                                           );
                    }

                    gemInfos.Add(gemInfo);
                }
            }
            ti.GemInfos = gemInfos;

            #endregion

            #region 쿨다운 (침식된 이유에 없음 → 입력시 오른쪽 버튼 이벤트에 넣을 수 있음)

            JSONNode variableStatAbilityNode = optionalStatNode["VARIABLESTAT_ABILITY"];

            // Abilitys is assigned only when "VARIABLESTAT_ABILITY" has children; otherwise it
            // keeps the default value of the new struct.
            if (variableStatAbilityNode.Childs.Count() > 0)
            {
                ti.Abilitys = new ItemOptional.Ability(variableStatAbilityNode["AbilityName"].Value,
                variableStatAbilityNode["AbilityDesc"].Value
                );
            }

            #endregion
        }
        else
        {
            // TID is read with TryParse here. On failure TryParse sets the output to 0, so the
            // initial 1 is overwritten and a TID of "abc" ends up as 0. ItemPrice and CloseDate
            // below still use long.Parse and can throw.
            long tempLong = 1;
            long.TryParse(optionalDetailNode["TID"].Value, out tempLong);
            ti.TID = tempLong;
            ti.ItemContainer = new Itemcontainer(
                                      optionalDetailNode["ItemClass"].Value,
                                      optionalDetailNode["ItemName"].Value,
                                      optionalDetailNode["Icon"].Value,
                                      optionalDetailNode["OriginalItemName"].Value
                                      );
            ti.RequiredLevel = optionalDetailNode["RequiredLevel"].AsInt;
            ti.QUALITY = optionalDetailNode["QUALITY"].AsInt;
            ti.ItemPrice = long.Parse(optionalDetailNode["ItemPrice"].Value);
            ti.CharacterName = optionalDetailNode["CharacterName"].Value;
            ti.ItemCount = optionalDetailNode["ItemCount"].AsInt;
            ti.CloseDate = long.Parse(optionalDetailNode["CloseDate"].Value);
            ti.ItemColor = optionalDetailNode["ItemColor"].Value;
            ti.MaxDurability = optionalDetailNode["MaxDurability"].AsInt;
            ti.IsEmbeddedItem = optionalDetailNode["isEmbeddedItem"].AsBool;
            ti.AttributeEx = optionalDetailNode["AttributeEX"].Value;
            ti.ItemDetailDesc = optionalDetailNode["ItemDetailDesc"].Value;
            ti.StoreSellPrice = optionalDetailNode["SellPrice"].Value;
            ti.ItemRarity = optionalDetailNode["ItemRarity"].Value;
            ti.IconColorRGB = optionalDetailNode["IconColorRGB"].Value;
        }

        return ti;
    }

    /// <summary>
    /// Splits "KEY:value" pairs out of the text: a key is word characters, and a value runs up to
    /// the next comma or square bracket. For "A:1,B:x y" the result is {A:"1", B:"x y"}, and an
    /// empty string gives an empty map. Dictionary enumeration order is not defined, which is why
    /// ItemClassAttributeEx sorts its own copy.
    /// </summary>
    public static Dictionary<string, string> GetAttributeKeyValues(string attributeEx)
    {
        Dictionary<string, string> kvStore = new Dictionary<string, string>();

        if (attributeEx != string.Empty)
        {
            MatchCollection matches = Regex.Matches(attributeEx, @"(\w+):([^,\[\]]+)");

            for (int i = 0; i < matches.Count; i++)
            {
                // Dictionary.Add throws ArgumentException if the same key appears twice in the
                // text.
                kvStore.Add(matches[i].Groups[1].Value, matches[i].Groups[2].Value);
            }
        }

        kvStore.OrderBy(dt => dt.Key);

        return kvStore;
    }

    /// <summary>
    /// Formats the embedded class followed by the embedded attribute in brackets.
    /// "EMD_CLASS:c,EMD_ATTR:v" gives "c[v]", a missing part is simply left out, and both missing
    /// give an empty string.
    /// </summary>
    public static string GetEmbeddedAttributeEx(string attributeEx)
    {
        var attrs = GetAttributeKeyValues(attributeEx);
        var sb = new StringBuilder();

        string emdItemClass = string.Empty;

        if (attrs.TryGetValue(TradeItem.EmbeddedItemClass, out emdItemClass)) sb.Append(emdItemClass);

        string emdItemAttribute = string.Empty;

        if (attrs.TryGetValue(TradeItem.EmbeddedItemAttribute, out emdItemAttribute)) sb.AppendFormat("[{0}]", emdItemAttribute);

        return sb.ToString();
    }

    /// <summary>
    /// Returns null for a node without children. Otherwise it builds the enchant from its name,
    /// type and rank and adds one EnchantStat per "EnchantInfoList" element, in order.
    /// </summary>
    private static ItemOptional.Enchant DoParserEnchant(JSONNode node)
    {
        if (node.Childs.Count() > 0)
        {
            ItemOptional.Enchant enchant = new ItemOptional.Enchant(node["EnchantName"].Value,
                                                          node["EnchantTypeDesc"].Value,
                                                          node["EnchantRank"].Value);

            // A node with children must carry an "EnchantInfoList" array, because Count is read
            // from the AsArray result without a null check.
            JSONArray enchantInfoArr = node["EnchantInfoList"].AsArray;
            int enchantInfoArrCount = enchantInfoArr.Count;
            for (int i = 0; i < enchantInfoArrCount; i++)
            {
                var statNode = enchantInfoArr[i];

                enchant.AddEnchantStat(new ItemOptional.EnchantStat(statNode["StatName"].Value,
                                                          statNode["StatValue"].Value,
                                                          statNode["StatDesc"].Value));
            }

            return enchant;
        }

        return null;
    }
    #endregion

    #region operator

    /// <summary>
    /// Both operators delegate to the field-by-field Equals, so they share its handling of
    /// reference-typed members.
    /// </summary>
    public static bool operator ==(TradeItem s1, TradeItem s2)
    {
        return s1.Equals(s2);
    }

    public static bool operator !=(TradeItem s1, TradeItem s2)
    {
        return !s1.Equals(s2);
    }

    #endregion
}
