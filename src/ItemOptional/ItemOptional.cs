/*
 * Item option records for abilities, enchants with their stat lines, gem slots, combinations and
 * growth, mostly filled once through constructors with private setters. Enchant gathers
 * EnchantStat entries in a list it creates on the first AddEnchantStat call, and Growth joins its
 * text fields into one localized block. GemInfo is the only type whose properties stay writable
 * after construction, and Combination.Ability is the only other property set apart from a
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ItemOptional
{
    public class Ability
    {
        public Ability(string name, string desc)
        {
            Name = name;
            Desc = desc;
        }

        public string Name { get; private set; }
        public string Desc { get; private set; }

      
    }

    public class Enchant
    {

        /// <summary>
        /// Stays null until the first AddEnchantStat call creates the list.
        /// </summary>
        List<EnchantStat> _enchantStat;
        public Enchant(string name, string desc, string rank)
        {
            Name = name;
            Desc = desc;
            Rank = rank;
        }

        public string Name { get; private set; }
        public string Desc { get; private set; }
        public string Rank { get; private set; }
        public void AddEnchantStat(EnchantStat stat)
        {
            if (_enchantStat == null)
                _enchantStat = new List<EnchantStat>();

            _enchantStat.Add(stat);
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers see later additions and can change it;
        /// returns null when no stat was ever added.
        /// </summary>
        public List<EnchantStat> GetEnchantStats()
        {
            return _enchantStat;
        }


    }

    public class GemInfo
    {
        public GemInfo(bool enable, string stat, string desc, string name)
        {
            IsEnable = enable;
            Stat = stat;
            Desc = desc;
            Name = name;
        }

        public bool IsEnable { get; set; }
        public string Stat { get; set; }
        public string Desc { get; set; }

        public string Name { get; set; }
    }

    public class EnchantStat
    {
        public EnchantStat(string name, string value, string desc)
        {
            StatName = name;
            StatValue = value;
            StatDesc = desc;
        }

        public string StatName { get; private set; }
        public string StatValue { get; private set; }
        public string StatDesc { get; private set; }
    }

    public class Combination
    {
        public Combination(int inx, string name, string stat)
        {
            Index = inx;
            Name = name;
            Stat = stat;
        }

        public int Index { get; private set; }
        public string Name { get; private set; }
        public string Stat { get; private set; }
        /// <summary>
        /// Settable after construction, unlike the other properties here, so an Ability can be
        /// attached after the Combination is built.
        /// </summary>
        public Ability Ability { get; set; }
    }

    public class Growth
    {
        public Growth(string limit, string decrease, string ostat, string desc, string tot)
        {
            Limit = limit;
            Decrease = decrease;
            OriginalStat = ostat;
            Desc = desc;
            TotStat = tot;
        }

        public string Limit { get; private set; }
        public string Decrease { get; private set; }
        public string OriginalStat { get; private set; }
        public string Desc { get; private set; }
        public string TotStat { get; private set; }

        /// <summary>
        /// Builds the localized title, TotStat, a blank line, then Limit, Decrease, Desc and
        /// OriginalStat, each on its own line; a null field adds nothing before its line break.
        /// </summary>
        public string GetTextEnumerate()
        {
            return new StringBuilder(Localization.Get("growth_effect_title")).AppendLine().Append(TotStat).AppendLine().AppendLine().Append(Limit).AppendLine().Append(Decrease).AppendLine().Append(Desc).AppendLine().Append(OriginalStat).ToString();
        }

    }
}
