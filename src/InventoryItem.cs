/*
 * Drives one inventory slot widget, found by Slot in the storage grid or by Part in the equipment
 * grid. SetItem stores an item bundle and turns on its icon, count and status marks. Clear returns
 * the slot to its empty look and forgets the bundle. SubtractionItemCount lowers the stack after a
 * sale and clears the slot when nothing is left, and clicking a filled slot opens a fresh
 * item-information window.
 */
using UnityEngine;
using SimpleJSON;
using System;
using System.Linq;

public class InventoryItem : MonoBehaviour
{



    /// <summary>
    /// 아이템 파츠(착용구분)
    /// </summary>
    public enum Parts
    {
        /// <summary>
        /// These values match the integer "Part" field that Inventory casts from server data; NONE,
        /// 99, marks a combat slot that takes no item.
        /// </summary>
        RIGHTHAND = 1, //	오른손
        LEFTHAND = 2, // 양손
        SUBWEAPON = 3, // 왼손
        HEAD = 4, //머리
        UPPER = 5, //상의
        LOWER = 6, //하의
        HAND = 7, //손
        LEG = 8, //다리
        WING = 9, //날개
        TAIL = 10, //꼬리
        RIGHTFINGER = 11, //반지
        LEFTFINGER = 12, //다른반지
        EARRING = 13, //귀고리
        BELT = 14, //벨트
        CHARM = 15, //부적
        ARTIFACT = 16, //보주
        RIGHTEPAULET = 17, //숄더
        LEFTEPAULET = 18, //숄더
        NONE = 99

    }

    /// <summary>
    /// 아이템 파츠(착용구분)
    /// </summary>
    [SerializeField]
    public Parts Part = Parts.NONE;

    /// <summary>
    /// 슬록ID
    /// </summary>
    [SerializeField]
    int _Slot;
    public int Slot
    {
        get
        {
            return _Slot;
        }

        set
        {
            _Slot = value;
        }
    }
    /// <summary>
    /// 빈템
    /// </summary>
    [SerializeField]
    UISprite _spEmptyItem = null;
    /// <summary>
    /// 테두리
    /// </summary>
    [SerializeField]
    UISprite _spborder = null;
    /// <summary>
    /// 거래불가
    /// </summary>
    [SerializeField]
    UISprite _spTradle = null;
    /// <summary>
    /// 사용불가
    /// </summary>
    [SerializeField]
    UISprite _spImpossibility = null;

    /// <summary>
    /// 면선택 표시
    /// </summary>
    [SerializeField]
    UISprite _spBackwhite = null;

    /// <summary>
    /// 잠김
    /// </summary>
    [SerializeField]
    UISprite _spitemLock = null;
    /// <summary>
    /// 임베드
    /// </summary>
    [SerializeField]
    UISprite _spEmbedd = null;
    [SerializeField]
    UITexture _iconTexture = null;

    [SerializeField]
    UILabel _lbItemCount = null;

    private InventoryBundle? _Currentitem = null;

    public void OnClickItem()
    {

        if (_Currentitem.HasValue)
        {
            AnalyticsBox.ClickAnalytics("ON_IVENTORY_ITEM_CLICK");

            InventoryBundle bundle = _Currentitem.Value;

            CWindow window = CWindow.Get(UIDS.ItemInfo);
            if (window != null)
            {
                // Any open item-information window is destroyed along with its parent, so only one
                // exists. The new one is created under the inventory window's parent and slides to
                // y = -197.
                NGUITools.DestroyImmediate(window.transform.parent.gameObject);
            }

            window = CWindow.CreateWindow(CWindow.Get(UIDS.MyInventory).transform.parent.gameObject, UIDS.ItemInfo);
            var info = window.GetComponentInParent<ItemInfomation>();
            StartCoroutine(info.OnSetItemInfomation(bundle.Item, bundle.Inventory, false));
            window.OnShowAnimateMove(true, new Vector3(0, -197, 0), 10f);
        }


    }

    public void SetItem(InventoryBundle? bundle)
    {
        // A null bundle changes nothing, so the slot keeps whatever it showed before.
        if (bundle.HasValue)
        {
            _Currentitem = bundle;



            InventoryBundle item = bundle.Value;
            _iconTexture.gameObject.SetActive(true);
            _lbItemCount.gameObject.SetActive(true);


            int ItemCount = item.Item.ItemCount;
            // A stack of one shows no number, and SubtractionItemCount then parses the empty label
            // as 0.
            if (ItemCount > 1)
                _lbItemCount.text = string.Format("{0}", ItemCount);
            else
                _lbItemCount.text = string.Empty;

            _spEmptyItem.spriteName = "00_item_bg_g";

            _spborder.alpha = 1;
            // The untradeable mark is only switched on here. Clear switches it off, and the
            // callers clear slots before refilling them.
            if (!item.Inventory.IsTradeable)
            {
                _spTradle.gameObject.SetActive(true);
            }

            // Only failures raised while starting the icon download are caught, and they are
            // logged only in debug builds.
            try
            {
                StartCoroutine(item.Item.ItemContainer.StartItemIconTextureDownload(_iconTexture));
            }
            catch (Exception e)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogWarning(e.Message);
                }
            }

            if (item.Item.IsEmbeddedItem)
            {
                _spEmbedd.gameObject.SetActive(true);
            }
            else
            {
                _spEmbedd.gameObject.SetActive(false);
            }
            /**
            * 리미티드 등급 아이템 사용불가처리
            */
            GameCharacter character = CharacterManager.Instance.SeletedCharacter;
            // Because && binds tighter than ||, the slot is marked unusable in three cases. A
            // non-empty class restriction lacks the character's class, the required level is above
            // the character's (for example 30 against 25), or the item has expired.
            if (!string.IsNullOrEmpty(item.Item.ClassRestriction) && !item.Item.ClassRestriction.Contains(character.ClassName) || (item.Item.RequiredLevel > character.LevelInt || item.Inventory.IsExpire))
            {
                _spImpossibility.gameObject.SetActive(true);
            }
            else
            {
                _spImpossibility.gameObject.SetActive(false);
            }

            if (item.Item.ItemLocked)
            {
                _spitemLock.gameObject.SetActive(true);
            }
            else
            {
                _spitemLock.gameObject.SetActive(false);
            }


        }
    }


    public TradeItem SubtractionItemCount(int sellcount)
    {
        int itemCount = 0;
        // The count is read back from the label. A single item, whose label is empty, parses as 0,
        // so selling 1 gives -1 and clears the slot; a label of "5" minus 2 leaves "3".
        int.TryParse(_lbItemCount.text, out itemCount);

        itemCount = itemCount - sellcount;



        // Requires a stored bundle; on an empty slot Value throws InvalidOperationException.
        InventoryBundle bundle = _Currentitem.Value;
        TradeItem item = bundle.Item;

        if (itemCount > 0)
        {

            item.ItemCount = itemCount;
            _lbItemCount.text = itemCount.ToString();

            _Currentitem = new InventoryBundle(item, bundle.Inventory);
        }
        else
        {
            Clear();

        }

        // When the slot was cleared, the returned item keeps the count it had before the sale.
        return item;
    }




    public void Clear()
    {

        // A slot with Slot -1 and Part NONE is left exactly as it is.
        if (Slot == -1 && Part == Parts.NONE)
            return;


        _iconTexture.mainTexture = null;
        _iconTexture.gameObject.SetActive(false);
        _spborder.spriteName = "00_item_border";
        _lbItemCount.text = string.Empty;

        _Currentitem = null;


        _spEmptyItem.spriteName = "01_notice_line4x4";
        _spborder.alpha = 0.01f;
        _iconTexture.color = Color.white;
        _spEmptyItem.color = Utils.HexToColor("C9C9C9");
        _spImpossibility.gameObject.SetActive(false);

        _spTradle.gameObject.SetActive(false);
        _spitemLock.gameObject.SetActive(false);
        _spEmbedd.gameObject.SetActive(false);

    }

    public void Hide()
    {
        Clear();
        // Besides clearing, zeroing these two sprites makes the slot's frame invisible.
        _spEmptyItem.alpha = 0;
        _spBackwhite.alpha = 0;
    }
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }




}
