/*
 * Shared data types for the trade and character screens: small records for abilities, enchants,
 * Block entries, daily content, guilds, friends, hot springs and item entries, several wrapped in
 * list holders that create their list on the first add, so each getter returns null until then.
 * DataStructs is a process-wide cache keyed by RequestTag, where response handlers store parsed
 * lists and screens later read them back by the same tag. GameCharacter.Parsing turns a JSON reply
 * into GameCharacter objects with guild info and also saves one comma-joined friend-name list for
 * all characters. Block and Itemcontainer are structs whose equality compares every field.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;
using SimpleJSON;

public class AbilityInfo
{
    public AbilityInfo(string abilityclass, string name)
    {
        AbilityClass = abilityclass;
        AbilityName = name;
    }

    public string AbilityClass { get; private set; }
    public string AbilityName { get; private set; }


    /// <summary>
    /// String conversion yields only the name; EnchantInfo does the same with EnchantName.
    /// </summary>
    public override string ToString()
    {
        return AbilityName;
    }

}

public class AbilityInfos
{
    List<AbilityInfo> _abilityInfos;

    public void AddAbilityInfo(AbilityInfo info)
    {
        if (_abilityInfos == null)
            _abilityInfos = new List<AbilityInfo>();
        _abilityInfos.Add(info);
    }

    /// <summary>
    /// Returns the live list, or null if no AbilityInfo was ever added; EnchantInfos.GetEnchants
    /// behaves the same way.
    /// </summary>
    public List<AbilityInfo> GetAbilitys()
    {
        return _abilityInfos;
    }
}


public class EnchantInfo
{
    public EnchantInfo(string enchntclass, string name)
    {
        EnchantClass = enchntclass;
        EnchantName = name;
    }

    public string EnchantClass { get; private set; }
    public string EnchantName { get; private set; }
    public override string ToString()
    {
        return EnchantName;
    }
}

public class EnchantInfos
{
    List<EnchantInfo> _enchantInfos;

    public void AddEnchantInfo(EnchantInfo info)
    {
        if (_enchantInfos == null)
            _enchantInfos = new List<EnchantInfo>();
        _enchantInfos.Add(info);
    }

    public List<EnchantInfo> GetEnchants()
    {
        return _enchantInfos;
    }
}

public struct Block
{
    /// <summary>
    /// FromCID arrives as text and goes through TryParse, so a missing or non-numeric value leaves
    /// it 0 instead of throwing.
    /// </summary>
    public Block(int code, string fcid, int rowid, string name, int lv,int cls)
    {
        ServerCode = code;
        long tmpFromCID = 0;
        long.TryParse( fcid, out tmpFromCID);
        FromCID = tmpFromCID;
        RowID = rowid;
        Name = name;
        Level = lv;
        Class = cls;
    }

    public int ServerCode { get; private set; }
    public long FromCID { get; private set; }
    public int RowID { get; private set; }
    public string Name { get; private set; }
    public int Level { get; private set; }
    public int Class { get; private set; }

    /// <summary>
    /// On a struct base.Equals is ValueType.Equals, which compares every field, so two Blocks are
    /// equal only when server code, CID, row id, name, level and class all match; == and != reuse
    /// this.
    /// </summary>
    public override bool Equals(object obj)
    {
        return base.Equals(obj);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public static bool operator ==(Block s1, Block s2)
    {
        return s1.Equals(s2);
    }

    public static bool operator !=(Block s1, Block s2)
    {
        return !s1.Equals(s2);
    }
}

public class BookMark 
{

}

/// <summary>
/// Groups the four daily lists into one object; the lists are kept by reference as passed, not
/// copied.
/// </summary>
public class DailyCombats
{
    public DailyCombats(List<TodayCombats> tcbt, List<EqualQuest> eq, List<DailyMission> dm, List<GiantRaid> gr)
    {
        TodayCombats = tcbt;

        EqualQuest = eq;

        DailyMission = dm;

        GiantRaid = gr;
    }

    public List<TodayCombats> TodayCombats { get; private set; }

    public List<EqualQuest> EqualQuest { get; private set; }

    public List<DailyMission> DailyMission { get; private set; }

    public List<GiantRaid> GiantRaid { get; private set; }
}

public class TodayCombats
{
    public TodayCombats(string title, string stage)
    {
        Title = title;
        Stage = stage;
    }
    public string Title { get; private set; }
    public string Stage { get; private set; }

}

public class EqualQuest
{
    public EqualQuest(string title, bool israid)
    {
        Title = title;
        IsRaid = israid;
    }
    public string Title { get; private set; }

    public bool IsRaid { get; private set; }
}

public class DailyMission
{
    public DailyMission(string title, string rewardclass, string rewardname,int cnt, int goalcnt)
    {
        Title = title;
        RewardItemClass = rewardclass;
        RewardItemName = rewardname;
        Count = cnt;
        GoalCount = goalcnt;
    }

    public string Title { get; private set; }

    public string RewardItemClass { get; private set; }

    public string RewardItemName { get; private set; }

    public int Count { get; private set; }

    public int GoalCount { get; private set; }
}

public class GiantRaid
{
    public GiantRaid(string title, string stage)
    {
        Title = title;
        Stage = stage;
    }

    public string Title { get; private set; }

    public string Stage { get; private set; }
}

public class DataStructs
{
    //한 번에 모두 리퀘스트 하지 않기 때문에 객체로 캐싱해주고 호출하는시점에서 이 객체를 구축해줘도 된다.
    static Dictionary<RequestTag,object> _dataStructs = new Dictionary<RequestTag,object>();

    /// <summary>
    /// Guards the dictionary in Add, Remove, Get, IsContainsKey, AddItem and RemoveItem.
    /// </summary>
    static private readonly System.Object Lock = new System.Object();

    /// <summary>
    /// Inserts or overwrites: a second Add with the same tag replaces the earlier object, so each
    /// tag holds at most one cached value.
    /// </summary>
    public static void Add<T>(T o,RequestTag key) where T : class
    {

        lock(Lock)
        {
            if (!_dataStructs.ContainsKey(key))
            {
                _dataStructs.Add(key, o);
            }
            else
            {
                _dataStructs[key] = o;
            }
        }
    }

    public static void Clear()
    {
        _dataStructs.Clear();
    }

    public static void Remove(RequestTag key)
    {
        lock(Lock)
        {
            _dataStructs.Remove(key);
        }
    }

    /// <summary>
    /// Returns null both when the tag is missing and when the stored object is not a T, because as
    /// yields null on a type mismatch; the nested IsContainsKey call takes the same lock again,
    /// which a C# lock allows on the same thread.
    /// </summary>
    public static T Get<T>(RequestTag tag) where T : class
    {
        lock (Lock)
        {
            if (IsContainsKey(tag))
            {
                return _dataStructs[tag] as T;
            }

            return null;
        }
    }

    public static bool IsContainsKey(RequestTag key)
    {
        lock (Lock)
        {
            return _dataStructs.ContainsKey(key);
        }
    }

    /// <summary>
    /// Appends to a cached List&lt;T&gt; in place; if the tag is absent or holds another type, the
    /// call does nothing and reports nothing.
    /// </summary>
    public static void AddItem<T>(RequestTag key, T item) where T : struct
    {
        lock (Lock)
        {
            if (_dataStructs.ContainsKey(key) && _dataStructs[key] is List<T>)
            {
                List<T> o = _dataStructs[key] as List<T>;
                o.Add(item);
            }
        }
    }

    /// <summary>
    /// List.Remove drops only the first element equal to item and does nothing if none matches.
    /// </summary>
    public static void RemoveItem<T>(RequestTag key, T item) where T : class
    {
        lock (Lock)
        {
            if (_dataStructs.ContainsKey(key) && _dataStructs[key] is List<T>)
            {
                List<T> o = _dataStructs[key] as List<T>;
                o.Remove(item);
            }
        }
    }
}

public class DetailOption
{
    public DetailOption(string type, string typetitle, int optype, string optypetitle, bool isnumber)
    {
        StatType = type;
        TypeTitle = typetitle;
        OperatorType = optype;
        OperatorTypeTitle = optypetitle;
        IsNumber = isnumber;
    }

    
    public string StatType { get; private set; }
    public string TypeTitle { get; private set; }
    public string OperatorTypeTitle { get; private set; }
    public int OperatorType { get; private set; }
    public bool IsNumber { get; private set; }

    /// <summary>
    /// Displays as the operator title rather than the stat type.
    /// </summary>
    public override string ToString()
    {
        return OperatorTypeTitle;
    }
}

public class DevTalk
{

    public DevTalk(string name, string summary, string closedate)
    {
        Name = name;
        Summary = summary;
        CloaseDate = closedate;
    }

    public string Name { get; set; }

    public string Summary { get; set; }

    public string CloaseDate { get; set; }
}

public class GameCharacter
{
    public string Name { get; set; }
    public string ServerName { get; set; }
    public string ServerNameCyletixPlug { get; set; }

    public string GuildChatURI { get; set; }
    public string TalkChatURI { get; set; }
    public long CID { get; set; }
    public string CIDSTR { get; set; }
    public byte Class { get; set; }
    public string ClassName { get; set; }
    public string ClassNameEN { get; set; }
    public string Quote { get; set; }
    public long Gold { get; set; }
    public string GoldId { get; set; }

    public int GoldCheckSum { get; set; }

    public bool SecondPassword { get; set; }
    public bool OTP { get; set; }
    public string LevelColorString { get; set; }


    public GameGuild GuildInfo { get; set; }

    private string _level = string.Empty;
    /// <summary>
    /// Setting Level also sets LevelInt through Convert.ToInt32, so non-integer text throws
    /// FormatException and null gives 0; setting LevelInt directly leaves Level unchanged.
    /// </summary>
    public string Level
    {
        get { return _level; }
        set
        {
            _level = value;
            LevelInt = System.Convert.ToInt32(value);
        }
    }
    public int LevelInt { get; set; }

    /// <summary>
    /// Created on the first AddFriend; GetFriends returns null before that and the live list after.
    /// </summary>
    List<GameFriend> _friendList;
    public void AddFriend(GameFriend friend)
    {
        if (_friendList == null)
            _friendList = new List<GameFriend>();

        _friendList.Add(friend);
    }

    public List<GameFriend> GetFriends()
    {
        return _friendList;
    }


    /// <summary>
    /// Reads each child of node["Characters"] in order and returns one GameCharacter per child; CID
    /// and Gold go through long.Parse and Level through Convert.ToInt32, so a non-numeric value in
    /// any of them throws and stops the whole parse.
    /// </summary>
    public static List<GameCharacter> Parsing(JSONNode node)
    {
        JSONNode characterNode = node["Characters"];

        var enumerator = characterNode.Childs.GetEnumerator();

        List<GameCharacter> characters = new List<GameCharacter>();


        // One builder serves all characters, so friend names of every character land in a single
        // list with duplicates kept; e.g. characters with friends A,B and B give "A,B,B".
        System.Text.StringBuilder myfriends = new System.Text.StringBuilder();

        while (enumerator.MoveNext())
        {
            JSONNode n = enumerator.Current;
            GameCharacter character = new GameCharacter();

            character.Name = n["Name"].Value;
            character.ServerName = n["ServerName"].Value;
            character.ServerNameCyletixPlug = n["ServerNameCyletixPlug"].Value;

            character.GuildChatURI = n["GuildChatURI"].Value;
            // The reply's WhisperURI field is stored as TalkChatURI.
            character.TalkChatURI = n["WhisperURI"].Value;


            character.CIDSTR = n["CIDSTR"].Value;
            character.CID = long.Parse(character.CIDSTR);

            character.Level = n["Level"].Value;
            character.Class = (byte)n["Class"].AsInt;
            character.ClassName = n["ClassName"].Value;
            character.Quote = n["Quote"].Value;
            character.Gold = long.Parse(n["Gold"].Value);
            character.GoldId = n["GoldId"].Value;
            character.GoldCheckSum = n["GoldCheckSum"].AsInt;
            
            character.SecondPassword = n["SecondPassword"].AsBool;
            character.OTP = n["OTP"].AsBool;
            character.LevelColorString = n["LevelColor"].Value;
            character.ClassNameEN = n["ClassNameEN"].Value;

            JSONNode guildnode = n["guildinfo"];
            if (Debug.isDebugBuild)
            {
                Debug.Log(guildnode);
            }

            // A GameGuild is built for every character whatever guildinfo contains; hasGuildInfo
            // carries the reply's own flag.
            GameGuild ginfo = new GameGuild();

            ginfo.Id = guildnode["Id"].AsInt;
            ginfo.Level = guildnode["Level"].AsInt;
            ginfo.Master = guildnode["Master"].Value;
            ginfo.Notice = guildnode["Notice"].Value;
            ginfo.Point = guildnode["Point"].AsInt;
            ginfo.RealUserCount = guildnode["RealUserCount"].AsInt;
            ginfo.hasGuildInfo = guildnode["hasGuildInfo"].AsBool;
            ginfo.Exp = guildnode["Exp"].AsInt;
            ginfo.GPGainType = guildnode["GPGainType"].AsInt;
            // The guild name comes from the strName key, not Name.
            ginfo.Name = guildnode["strName"].Value;

            character.GuildInfo = ginfo;

            JSONNode friendNode = n["FriendList"];

            // Friend names are only collected into the shared string here; no GameFriend is added
            // to the character.
            if(friendNode!=null && friendNode.Count > 0)
            {
                var fe = friendNode.Childs.GetEnumerator();

                while(fe.MoveNext())
                {
                    JSONNode fn = fe.Current;
                    myfriends.Append(fn["CharacterName"].Value).Append(",");
                }
            }



            characters.Add(character);
        }

        // Drops the trailing comma left by the loop; with no friends the saved string is empty.
        if(myfriends.Length>0)
        {
            myfriends.Length -= 1;
        }

        // Runs once after all characters and overwrites the stored friend list even when it is
        // empty.
        PrefsApplicationData.SetMyFriends(myfriends.ToString());

        return characters;
    }
}

public class GuildUser
{
    public GuildUser(string classofGuild, string name)
    {
        ClassOfGuild = classofGuild;
        Name = name;
        // Each member starts offline; State changes later through its public setter.
        State = States.OffLine;
    }

    public string ClassOfGuild { get; private set; }
    public string Name { get; private set; }
    public States State { get; set; }
    public Types Type { get; set; }
    public ChatMember.Kind Kind { get; set; }

    public enum States
    {
        Online,
        OffLine
    }

    public enum Types
    {
        Title,
        Item
    }
}

public class GameFriend
{
    /// <summary>
    /// Regular friend row: IsTitle is set false explicitly and GroupCount stays 0.
    /// </summary>
    public GameFriend(string name, string level, string lastcontime, bool iscon, byte byclass)
    {
        Name = name;
        Level = level;
        LastConnectedTime = lastcontime;
        IsConnection = iscon;
        Class = byclass;

        IsTitle = false;
    }

    /// <summary>
    /// Group header row: only the title flag, connection flag and member count are set, so Name,
    /// Level and LastConnectedTime stay null.
    /// </summary>
    public GameFriend(bool isTitle, bool isConnection, int count)
    {
        IsTitle = isTitle;
        IsConnection = isConnection;
        GroupCount = count;
    }

    /// <summary>
    /// Placeholder row carrying only a name; both flags stay false and GroupCount stays 0.
    /// </summary>
    public GameFriend(string empty)
    {
        Name = empty;
    }

    public string Name { get; private set; }
    public string Level { get; private set; }
    public string LastConnectedTime { get; private set; }
    public bool IsConnection { get; private set; }
    public byte Class { get; private set; }
    public bool IsTitle { get; private set; }
    public int GroupCount { get; private set; }
}

public class GameGuild
{
    public bool hasGuildInfo { get; set; }
    public int Id { get; set; }
    public int RealUserCount { get; set; }
    public string Master { get; set; }
    public string Notice { get; set; }
    public int Level { get; set; }
    public int Exp { get; set; }
    public int GPGainType { get; set; }
    public int Point { get; set; }
    public string Name { get; set; }
}

public class HotSpring
{
    public HotSpring(int channel, string ownername, string townname, string itemname, string itemclass, string remaintime)
    {
        Channel = channel;
        OwnerName = ownername;
        TownName = townname;
        ItemName = itemname;
        ItemClass = itemclass;
        RemainingTime = remaintime;
    }

    public int Channel { get; private set; }
    public string OwnerName { get; private set; }
    public string TownName { get; private set; }
    public string ItemName { get; private set; }
    public string ItemClass { get; private set; }
    public string RemainingTime { get; private set; }
    /// <summary>
    /// The only property writable after construction, so an entry can be flagged as removed in
    /// place.
    /// </summary>
    public bool IsRemoved { get; set; }
}

public class ItemAutoComplete
{
    public ItemAutoComplete(string name, string iclass, string category, string sub, string level)
    {
        ItemName = name;
        Debug.Log(iclass);

        ItemClass = iclass;
        Category = category;
        SubCategory = sub;
        RequiredLevel = level;
    }

    public string ItemName { get; private set; }
    public string ItemClass { get; private set; }
    public string Category { get; private set; }
    public string SubCategory { get; private set; }
    public string RequiredLevel { get; private set; }
}

public class Itemcontainers 
{
    List<Itemcontainer> _itemContainers;

    public void AddSubItemContainer(Itemcontainer item)
    {
        if (_itemContainers == null)
            _itemContainers = new List<Itemcontainer>();

        _itemContainers.Add(item);
    }

    /// <summary>
    /// Throws NullReferenceException if nothing was added yet and ArgumentOutOfRangeException for
    /// an index outside the list.
    /// </summary>
    public Itemcontainer GetSubItemContainerAt(int idx)
    { 
        return _itemContainers[idx];
    }

    public List<Itemcontainer> GetSubItemContainers()
    {
        return _itemContainers;
    }
}

public struct Itemcontainer
{
    /// <summary>
    /// this() zero-initializes every field first; without it this constructor would leave
    /// OriginalItemName and Icon unassigned, which a struct constructor may not do.
    /// </summary>
    public Itemcontainer(string itemclass, string itemname, string url) : this()
    {

        ItemClass = itemclass;
        ItemName = itemname;
        // The full icon URL is the shared icon directory plus the given path, while
        // ItemIconUrlOrigin keeps the path alone.
        ItemIconUrl = Context.Instance.URL_ICON_DIR + url;
        ItemIconUrlOrigin = url;
    }

    public Itemcontainer(string itemclass, string itemname, string url, string orginName) : this(itemclass, itemname, url)
    {
        OriginalItemName = orginName;
    }

    /// <summary>
    /// Variant without an icon path: passes an empty url on to the main constructor.
    /// </summary>
    public Itemcontainer(string itemclass, string itemname) : this(itemclass, itemname, string.Empty)
    {
    }
     
    public string ItemClass { get; set; }
    public string ItemName { get; set; }
    public string OriginalItemName { get; set; }
    public string ItemIconUrl { get; set; }
    public string ItemIconUrlOrigin { get; set; }

    public Texture2D Icon { get; private set; }

    /// <summary>
    /// Runs the download as a coroutine on the IconContainer singleton and waits until it finishes;
    /// the texture is loaded into the passed UITexture.
    /// </summary>
    public IEnumerator StartItemIconTextureDownload(UITexture textrue)
    {
        IconContainer con = IconContainer.Instance;
        yield return con.StartCoroutine(con.StartItemIconTextureDownload(ItemIconUrl, textrue));
    }

    public override string ToString()
    {
        return ItemName;
    }

    /// <summary>
    /// Field-by-field ValueType comparison as in Block, so two entries with the same class and name
    /// but different icon URLs are not equal.
    /// </summary>
    public override bool Equals(object obj)
    {
        return base.Equals(obj);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public static bool operator ==(Itemcontainer s1, Itemcontainer s2)
    {
        return s1.Equals(s2);
    }

    public static bool operator !=(Itemcontainer s1, Itemcontainer s2)
    {
        return !s1.Equals(s2);
    }
}
