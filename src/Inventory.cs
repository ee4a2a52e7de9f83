/*
 * Shows the selected character's equipment and storage inventory in two tabs. Awake builds the
 * slot widgets once. Choosing a tab swaps the visible panel, clears its slots and posts a request;
 * OnResponse routes the reply by tag to DoResponse, which fills slots by Slot number or by Part.
 * The storage tab first fetches each storage's open state and waits for it before loading that
 * storage's items. One _CurrentRequest field holds the latest request, and CloseRequest detaches
 * and disposes it when the loading toast hides or the object is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using System;
using System.Linq;
using BestHTTP;

public class Inventory : MonoBehaviour
{

    public enum TAB
    {
        NONE,
        COMBAT_INVENTORY,
        INVENTORY
    }

    /// <summary>
    /// One combat slot is created per entry, in this order, so the list fixes the equipment grid's
    /// layout; each slot then receives server items by its Part value.
    /// </summary>
    public static readonly List<InventoryItem.Parts> COMBAT_INVENTORYS = new List<InventoryItem.Parts>() 
{
    InventoryItem.Parts.EARRING,
    InventoryItem.Parts.HEAD,
    InventoryItem.Parts.WING,
    InventoryItem.Parts.RIGHTHAND,
    InventoryItem.Parts.UPPER,
    InventoryItem.Parts.LEFTHAND,
    InventoryItem.Parts.SUBWEAPON,
    InventoryItem.Parts.LOWER,
    InventoryItem.Parts.HAND,
    InventoryItem.Parts.BELT,
    InventoryItem.Parts.LEG,
    InventoryItem.Parts.CHARM,
    InventoryItem.Parts.RIGHTFINGER,
    InventoryItem.Parts.ARTIFACT,
    InventoryItem.Parts.LEFTFINGER,
    InventoryItem.Parts.RIGHTEPAULET,
    InventoryItem.Parts.TAIL,
    InventoryItem.Parts.LEFTEPAULET
};

    [SerializeField]
    UITable _Storages = null;

    [SerializeField]
    UIPanel _Inventorys = null;

    [SerializeField]
    UIPanel _CombatInventorys = null;

    [SerializeField]
    UISprite _spCharPicture = null;

    [SerializeField]
    UILabel _lbNickName = null;

    [SerializeField]
    UILabel _lbGuild = null;

    [SerializeField]
    UILabel _lbHaveGold = null;

    [SerializeField]
    UILabel _lbLevelNClass = null;

    [SerializeField]
    GameObject _CombatInv = null;

    [SerializeField]
    GameObject _MyInv = null;

    [SerializeField]
    GameObject _pfInventoryItem = null;

    [SerializeField]
    UIToggle _tgCombat = null;

    [SerializeField]
    UIToggle _tgInv = null;


    List<InventoryItem> _CombatInventoryItems = null;
    List<InventoryItem> _InventoryItems = null;

    /// <summary>
    /// Filled by DoResponse from a STORAGE_STATUS reply and read by InitInventory once
    /// StorageStatus has finished.
    /// </summary>
    List<StorageStatus> _currentStorageStatus = null;
    private CharacterManager _characterMgr
    {
        get { return CharacterManager.Instance; }
    }

    /// <summary>
    /// 현재 요청객체
    /// </summary>
    /// <returns>The request.</returns>
    public HTTPRequest _CurrentRequest { get; private set; }

    /// <summary>
    /// Static, so the last chosen tab survives closing and reopening; OnShowNotify reselects it.
    /// </summary>
    public static TAB CurrentTab = TAB.COMBAT_INVENTORY;
    /// <summary>
    /// When set to INVENTORY, the next finished show opens the storage tab and resets this to NONE,
    /// taking precedence over CurrentTab.
    /// </summary>
    public static TAB MoveTab = TAB.NONE;

    // Use this for initialization
    void Awake()
    {

        _InventoryItems = new List<InventoryItem>();

        GameObject goContainer = _Inventorys.transform.GetChild(0).gameObject;
        // Storage slots get Slot 0 to InventoryCount-1, the numbers DoResponse matches against
        // each item's "Slot" field.
        for (int i = 0, count = Context.Instance.InventoryCount; i < count; i++)
        {
            InventoryItem Invenitem = NGUITools.AddChild(goContainer, _pfInventoryItem).GetComponent<InventoryItem>();
            Invenitem.Slot = i;
            _InventoryItems.Add(Invenitem);
        }

        _CombatInventoryItems = new List<InventoryItem>();
        goContainer = _CombatInventorys.transform.GetChild(0).gameObject;
        for (int i = 0, count = COMBAT_INVENTORYS.Count; i < count; i++)
        {
            InventoryItem combatItem = NGUITools.AddChild(goContainer, _pfInventoryItem).GetComponent<InventoryItem>();
            // Without tail support the TAIL slot keeps its place in the grid but gets Part NONE
            // and is hidden. No equipped item is ever routed to it, and InitCombatInventory skips
            // clearing it.
            if (!Context.Instance.IsTail)
            {
                if (COMBAT_INVENTORYS[i] == InventoryItem.Parts.TAIL)
                {
                    combatItem.Part = InventoryItem.Parts.NONE;
                    combatItem.Hide();

                }
                else
                {
                    combatItem.Part = COMBAT_INVENTORYS[i];
                }
            }
            else
            {
                combatItem.Part = COMBAT_INVENTORYS[i];
            }
            _CombatInventoryItems.Add(combatItem);

        }

        // The storage panel stays invisible until InitInventory sets its alpha to 1.
        _Inventorys.alpha = 0;
    }

    IEnumerator Start()
    {
        GameCharacter character = _characterMgr.SeletedCharacter;
        if (character != null)
        {
            _lbNickName.text = character.Name;
            _lbHaveGold.text = character.Gold.ToString("n0");

            // With Level 35 this yields "35Lv. " followed by the class name.
            _lbLevelNClass.text = string.Format("{0}Lv. {1}", character.Level, character.ClassName);

            if (character.GuildInfo != null && !string.IsNullOrEmpty(character.GuildInfo.Name))
            {
                _lbGuild.text = character.GuildInfo.Name;
            }
            else
            {
                _lbGuild.text = Localization.Get("not_join_guild");
            }
            _spCharPicture.spriteName = Utils.GetCharacterClassToSpriteName(character.Class);
        }

        yield return null;

    }

    public void SetGold(long gold)
    {
        _lbHaveGold.text = gold.ToString("n0");
    }



    /**
     * 
     * 일반 시용자로 돌아간다.
     */
    private void OnNormalityUserArletCallback(GameObject go, bool posive)
    {
        if (posive)
        {

            MainTitle.BackScene();
        }

    }

    public void OnShowNotify(bool finisedAni)
    {
        // Tabs are reselected only after the show animation has finished.
        if (finisedAni)
        {
            if (MoveTab == TAB.INVENTORY)
            {
                _tgInv.Set(true);
                MoveTab = TAB.NONE;
            }
            else if (CurrentTab == TAB.COMBAT_INVENTORY)
            {
                _tgCombat.Set(true);
            }
            else if (CurrentTab == TAB.INVENTORY)
            {
                _tgInv.Set(true);
            }
        }
    }

    /// <summary>
    /// 전투인벤세팅
    /// </summary>
    IEnumerator InitCombatInventory()
    {
        _CombatInv.SetActive(true);
        _MyInv.SetActive(false);


        _Inventorys.alpha = 0;
        _Inventorys.gameObject.SetActive(false);

        _CombatInventorys.alpha = 1;
        _CombatInventorys.gameObject.SetActive(true);

        // Slots with Part NONE are left untouched; every other slot is emptied before the new
        // reply refills it.
        for (int i = 0, count = _CombatInventoryItems.Count; i < count; i++)
        {

            if (_CombatInventoryItems[i].Part != InventoryItem.Parts.NONE)
                _CombatInventoryItems[i].Clear();
        }

        StartCoroutine(GetCombatInventorys());
        yield return null;
    }


    public TradeItem DeleteInventoryItem(SInventory inven, int sellcount)
    {

        // First throws InvalidOperationException if no storage slot has the item's slot number.
        // The slot updates its own count and returns its item.
        InventoryItem item = _InventoryItems.First(s => s.Slot == inven.Slot);

        return item.SubtractionItemCount(sellcount);
    }

    /// <summary>
    /// 보유인벤소팅
    /// </summary>
    IEnumerator InitInventory(int collection = 0, bool checkopen = true)
    {
        // Remembering the collection lets OnInventory reopen the same storage when the tab is
        // chosen again.
        _nCurrentStorgeIndex = collection;
        _CombatInv.SetActive(false);
        _MyInv.SetActive(true);

        _CombatInventorys.alpha = 0;
        _CombatInventorys.gameObject.SetActive(false);

        _Inventorys.alpha = 1;
        _Inventorys.gameObject.SetActive(true);

        if (checkopen)
        {
            // Waits for the status request so _currentStorageStatus holds its reply before the
            // icons change. Each reported collection must have an InventoryStorage child with the
            // same Collection, because Find's result is used directly.
            yield return StartCoroutine(StorageStatus());

            List<InventoryStorage> storages = _Storages.GetComponentsInChildren<InventoryStorage>().ToList();

            if (_currentStorageStatus != null && _currentStorageStatus.Count > 0)
            {
                for (int i = 0, count = _currentStorageStatus.Count; i < count; i++)
                {
                    storages.Find(s => s.Collection == _currentStorageStatus[i].Collection).SetIsOpen(_currentStorageStatus[i].IsOpen);
                }
            }
        }


        for (int i = 0, count = _InventoryItems.Count; i < count; i++)
            _InventoryItems[i].Clear();

        // Runs after the status request completes, so both requests use _CurrentRequest in turn.
        StartCoroutine(GetInventorys(collection));
    }

    bool isFirst = true;
    public void OnToggleStorage(UIToggle toggle)
    {
        // The first notification is ignored whatever its value. Later ones act only when a storage
        // is switched on, and switching storages skips the status request and reloads only the
        // items.
        if (toggle.value && !isFirst)
        {
            InventoryStorage storage = toggle.GetComponent<InventoryStorage>();
            _Inventorys.alpha = 0.1f;
            StartCoroutine(InitInventory(storage.Collection, false));
        }
        isFirst = false;
    }


    public void OnToggle(UIToggle toggle)
    {
        if (toggle.value)
        {
            toggle.GetComponentInChildren<UILabel>().color = Utils.HexToColor("FF1E00");
        }
        else
        {
            toggle.GetComponentInChildren<UILabel>().color = Utils.HexToColor("999999");
        }

        // Any toggle not named "toggleCombatInventory" is treated as the storage tab. Both on and
        // off events reach the handlers below, which act only on the on event.
        if (toggle.name.CompareTo("toggleCombatInventory") == 0)
        {
            AnalyticsBox.ClickAnalytics("ON_COMBAT_INVENTORY_CLICK");
            OnCombatInventory(toggle.value);
        }
        else
        {
            AnalyticsBox.ClickAnalytics("ON_MY_INVENTORY_CLICK");
            OnInventory(toggle.value);
        }
    }

    //전투인벤 toggle 
    public void OnCombatInventory(bool toggle)
    {
        if (toggle)
        {
            CurrentTab = TAB.COMBAT_INVENTORY;
            StartCoroutine(InitCombatInventory());
        }
    }

    //내인벤 toggle 
    public void OnInventory(bool toggle)
    {
        if (toggle)
        {
            CurrentTab = TAB.INVENTORY;
            StartCoroutine(InitInventory(_nCurrentStorgeIndex));
        }
    }

    private int _nCurrentStorgeIndex = 0;

    /// <summary>
    /// 현재 요청객체 초기화
    /// </summary>
    void CloseRequest()
    {
        if (_CurrentRequest != null)
        {
            // Detaching the callback first keeps a reply that arrives later from reaching
            // OnResponse once the request is given up.
            _CurrentRequest.Callback = null;
            _CurrentRequest.Clear();
            _CurrentRequest.Dispose();
        }
        LoadingToast.UnHideEventListener();
    }


    void OnLoadingToastHide()
    {
        CloseRequest();
    }

    void OnDestroy()
    {
        CloseRequest();
    }


    /// <summary>
    /// 인벤토리리스트
    /// </summary>   
    /// <returns></returns>
    IEnumerator GetInventorys(int collection = -101)
    {
        LoadingToast.Show(OnLoadingToastHide);

        // The previous request is cleared and detached, so only the new request's reply is
        // handled.
        if (_CurrentRequest != null)
        {
            _CurrentRequest.Clear();
            _CurrentRequest.Callback = null;
        }

        _CurrentRequest = new HTTPRequest(new System.Uri(Context.Instance.URL_ITEM_INVEN),
            HTTPMethods.Post, OnResponse);
        _CurrentRequest.DisableCache = true;
        _CurrentRequest.Tag = RequestTag.Inventory;
        _CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
        if (collection > -1)
            form.AddField("collection", collection.ToString());

        _CurrentRequest.SetFields(form);
        if (Debug.isDebugBuild)
        {
            Debug.Log("URL : " + _CurrentRequest.Uri + "Request Field : collection" + collection);
        }
        _CurrentRequest.Send();

        yield return null;
    }

    /// <summary>
    /// 스토리지 창고 상태 조회
    /// </summary>
    IEnumerator StorageStatus()
    {
        LoadingToast.Show(OnLoadingToastHide);

        _CurrentRequest = new HTTPRequest(new System.Uri(Context.Instance.URL_STORAGE_STATUS),
            HTTPMethods.Post, OnResponse);
        _CurrentRequest.DisableCache = true;
        _CurrentRequest.Tag = RequestTag.STORAGE_STATUS;
        _CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        _CurrentRequest.SetFields(CharacterManager.Instance.GetSelectedCharatectParams());
        _CurrentRequest.Send();

        if (Debug.isDebugBuild)
        {
            Debug.Log("URL : " + _CurrentRequest.Uri + "Request Field :");
        }

        // HTTPRequest is itself an enumerator, so this yields until the request has finished
        // running, and only then does InitInventory continue.
        yield return StartCoroutine(_CurrentRequest);
    }

    /// <summary>
    /// 전투인벤토리리스트
    /// </summary>
    /// <returns></returns>
    IEnumerator GetCombatInventorys()
    {
        LoadingToast.Show(OnLoadingToastHide);
        // Uses the same endpoint as GetInventorys but sends no collection field and is tagged
        // CombatInventory, so DoResponse places its items by Part instead of Slot.
        _CurrentRequest = new HTTPRequest(new System.Uri(Context.Instance.URL_ITEM_INVEN),
            HTTPMethods.Post, OnResponse);
        _CurrentRequest.DisableCache = true;
        _CurrentRequest.Tag = RequestTag.CombatInventory;
        _CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        _CurrentRequest.SetFields(CharacterManager.Instance.GetSelectedCharatectParams());
        if (Debug.isDebugBuild)
        {
            Debug.Log("URL : " + _CurrentRequest.Uri + "Request Field :");
        }
        _CurrentRequest.Send();
        yield return null;
    }

    void DoResponse(RequestTag tag, HTTPResponse res)
    {
        string resText = res.DataAsText;
        JSONNode node = JSONNode.Parse(resText);
        if (Debug.isDebugBuild)
        {
            Debug.Log("Inventory Response ->>>" + resText);
        }
        // Any code other than ERR_CODE_OK shows ErrorMessage in a system alert and updates
        // nothing.
        int errCode = node["ErrorCode"].AsInt;
        string errMsg = node["ErrorMessage"].Value;

        if (errCode == HTTPHelper.ERR_CODE_OK)
        {
            switch (tag)
            {
                case RequestTag.Inventory:
                case RequestTag.CombatInventory:

                    var items = node["Items"].AsArray;
                    List<InventoryBundle> newItems = new List<InventoryBundle>();
                    for (int i = 0, max = items.Count; i < max; i++)
                    {


                        var inventorynode = items[i]["invenStat"];

                        // Entries without a non-empty "invenStat" object are skipped with a
                        // warning and never reach a slot.
                        if (inventorynode != null && inventorynode.Count > 0)
                        {
                            SInventory inven = new SInventory(
                            inventorynode["ItemID"].Value,
                            inventorynode["Collection"].AsInt,
                            inventorynode["Part"].AsInt,
                            inventorynode["Slot"].AsInt,
                            inventorynode["IsTradeable"].AsBool,
                            inventorynode["Tradable"].AsBool,
                            inventorynode["MaxDurabilityBonus"].AsInt,
                            inventorynode["ReducedDurability"].AsInt,
                            inventorynode["ExpireDesc"].Value,
                            inventorynode["IsExpiration"].AsBool);

                            newItems.Add(new InventoryBundle(TradeItem.ParserTradeItem(items[i]), inven));
                        }
                        else
                        {
                            Debug.LogWarning("inventoryNode is Null");
                        }

                    }

                    if (tag == RequestTag.Inventory)
                    {
                        // Items with Slot -1 are not placed. The rest go to the storage slot with
                        // the same number, which must exist because Find's result is used
                        // directly.
                        var slottedItems = newItems.Where(s => s.Inventory.Slot != -1).ToList();
                        for (int i = 0, max = slottedItems.Count; i < max; i++)
                        {
                            InventoryBundle bundle = slottedItems[i];
                            InventoryItem item = _InventoryItems.Find(s => s.Slot == bundle.Inventory.Slot);
                            item.SetItem(bundle);

                        }
                    }
                    else
                    {
                        // Only items with Part above 0 count as equipped. The integer is cast to
                        // Parts (13 becomes EARRING), and every combat slot with that part shows
                        // the item. A TAIL item finds no slot when tails are off, since that slot
                        // holds NONE.
                        var equippedItems = newItems.Where(s => s.Inventory.Part > 0).ToList();
                        for (int i = 0, max = equippedItems.Count; i < max; i++)
                        {
                            InventoryBundle bundle = equippedItems[i];
                            InventoryItem.Parts part = (InventoryItem.Parts)(bundle.Inventory.Part);
                            for (int ri = 0, riMax = _CombatInventoryItems.Count; ri < riMax; ri++)
                            {
                                if (_CombatInventoryItems[ri].Part == part)
                                {
                                    _CombatInventoryItems[ri].SetItem(bundle);
                                }
                            }

                        }

                    }
                    break;
                case RequestTag.STORAGE_STATUS:
                    List<StorageStatus> statuses = new List<StorageStatus>();

                    // Each entry's "IsOpen" and lower-case "collection" keys become a
                    // StorageStatus, and the new list replaces the previous one as a whole.
                    var statusList = node["StorageStatus"].AsArray;
                    for (int i = 0, count = statusList.Count; i < count; i++)
                    {
                        statuses.Add(new StorageStatus(statusList[i]["IsOpen"].AsBool, statusList[i]["collection"].AsInt));
                    }

                    _currentStorageStatus = statuses;
                    break;
            }
        }
        else
        {
            CAlret.CreateAlretSystemError(errMsg);
        }
        // The loading toast is hidden after both success and error bodies.
        LoadingToast.Hide();
    }

    void OnResponse(HTTPRequest req, HTTPResponse res)
    {
        // A finished request with a non-success status, an error and a timeout each raise an
        // alert; other states are ignored.
        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                {
                    DoResponse((RequestTag)req.Tag, res);
                }
                else
                {
                    CAlret.CreateAlretSystemError();
                }
                break;

            case HTTPRequestStates.Error:
                CAlret.CreateAlretSystemError();

                break;

            case HTTPRequestStates.TimedOut:

                CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString());
                break;

        }
    }
}
