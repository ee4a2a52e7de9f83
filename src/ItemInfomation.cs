/*
 * Fills an item detail window from a TradeItem and handles its bookmark toggle, back key and
 * show/hide effects. OnSetItemInfomation is a coroutine that stores the item in _CurrentItem and
 * turns each section widget on or off depending on which fields hold data. It also rebuilds the
 * star and color tables and repositions the outer table one frame later. The bookmark toggle
 * starts DoSetBookmark, which posts the item class to the favourites URL, and OnResponse routes
 * the reply to DoResponse, which keeps the cached favourites list under FAVORITE_GET_ITEM in step.
 * OnShowNotify and OnHideNotify switch MainTitle's go-back capture on and off, and Update relies
 * on that flag to let the back key close the sell stand, the buy stand or the window, in that
 * order.
 */
using System.Collections.Generic;
using BestHTTP;
using Heroes;
using SimpleJSON;
using UnityEngine;

public class ItemInfomation : MonoBehaviour
{
    [SerializeField]
    private
        UILabel _lbItemName;

    [SerializeField]
    private
        UILabel _lbLevel;

    [SerializeField]
    private
        UILabel _lbSeller;

    [SerializeField]
    private
        UILabel _lbCreator;

    [SerializeField]
    private
        UILabel _lbAntibind;

    [SerializeField]
    private
        UILabel _lbSellPrice;

    [SerializeField]
    private
        UILabel _lbWeight;

    [SerializeField]
    private
        UILabel _lbDurability;

    [SerializeField]
    private
        UILabel _lbItemCount;

    [SerializeField]
    private
        UILabel _lbExpireDate;

    [SerializeField]
    private
        UILabel _lbTotalStat;

    [SerializeField]
    private
        UILabel _lbAbility;

    [SerializeField]
    private
        UILabel _lbTradeble;

    [SerializeField]
    private
        UITable _Starts;

    [SerializeField]
    private
        UITable _Colors;

    [SerializeField]
    private
        UITable _Offset;

    [SerializeField]
    private
        UIWidget _ItemDetail;

    [SerializeField]
    private
        UIWidget _SkillEnhace;

    [SerializeField]
    private
        UIWidget _SpiritInjection;

    [SerializeField]
    private
        UIWidget _Required;

    [SerializeField]
    private
        UIWidget _ColorDetailDesc;

    [SerializeField]
    private
        UIWidget _GemInfo;

    [SerializeField]
    private
        UIWidget _Combinations;

    [SerializeField]
    private
        UIWidget _Prefix;

    [SerializeField]
    private
        UIWidget _Suffix;

    [SerializeField]
    private
        UIWidget _SetItem;

    [SerializeField]
    private
        UIWidget _Growth;

    [SerializeField]
    private
        GameObject _StarPrefab;

    [SerializeField]
    private
        GameObject _ColorPrefab;

    [SerializeField]
    private
        GameObject _RegisterGroup;

    [SerializeField]
    private
        UIToggle _tgBookmark;

    [SerializeField]
    private
        UISprite _spEmpty;

    [SerializeField]
    private
        UISprite _spOveray;

    [SerializeField]
    private
        UISprite _spItemlock;

    [SerializeField]
    private
        UISprite _spEmbedd;

    [SerializeField]
    private
        UIButton _btnClose;

    [SerializeField]
    private
        ItemSellStand _ItemSellStand;

    [SerializeField]
    private
        ItemBuyStand _ItemBuyStand;

    /// <summary>
    /// Found among the children in Awake. Update reads its IsShowing so that the back key acts only
    /// while this window is shown.
    /// </summary>
    private CWindow _Window;

    [SerializeField]
    private
        UITexture _IconTextrue;

    /// <summary>
    /// Set by OnSetItemInfomation and read later by the bookmark request and its response, so an
    /// item must have been set before bookmarking.
    /// </summary>
    TradeItem _CurrentItem;
    /// <summary>
    /// Copied from the optional inventory argument. It keeps its previous value when
    /// OnSetItemInfomation is called without one.
    /// </summary>
    SInventory _CurrentInventoryState;

    void Awake()
    {
        _Window = GetComponentInChildren<CWindow>();
    }

    /// <summary>
    /// Springs the close button up to y 350 and hides the ItemInfo window with its move animation.
    /// It also clears whatever was typed into both the sell and buy stands, so the next item starts
    /// with empty inputs.
    /// </summary>
    public void OnClickClose()
    {
        SpringPosition.Begin(_btnClose.gameObject, new Vector3(0, 350, 0), 25);
        CWindow.Get(UIDS.ItemInfo).OnHideAnimateMove(true, 10, false);
        _ItemSellStand.ClearInputed();
        _ItemBuyStand.ClearInputed();
    }

    public void OnDestroy()
    {
        MainTitle.SetStealGobackEvent(false);
    }

    /// <summary>
    /// Claims the back key for this window and starts the overlay at alpha 0.1. Once the show
    /// animation has finished, the overlay fades to 0.3 over 0.4 seconds. Before that, the close
    /// button springs to y 550, while OnClickClose moves it to 350.
    /// </summary>
    public void OnShowNotify(bool animationFinised)
    {
        _spOveray.alpha = 0.1f;
        MainTitle.SetStealGobackEvent(true);
        if (animationFinised)
        {
            TweenAlpha.Begin(_spOveray.gameObject, 0.4f, 0.3f);
        }
        else
        {
            SpringPosition.Begin(_btnClose.gameObject, new Vector3(0, 550, 0), 20);
        }
    }

    public void OnHideNotify(bool animationFinised)
    {
        // Releases the back key when hidden; the overlay is cleared to 0 only after the hide
        // animation has finished.
        MainTitle.SetStealGobackEvent(false);
        if (animationFinised)
        {
            _spOveray.alpha = 0;
        }
    }

    void Update()
    {
        // The back key is handled only while this window holds the go-back capture, is showing,
        // and no alert or loading toast is up. A visible sell stand is cancelled first, then the
        // buy stand, and the window closes only if neither is visible.
        if (MainTitle.IsStealGobackEvent() && _Window.IsShowing && !CAlret.Current && !LoadingToast.IsShowing &&
            Input.GetKeyUp(MainTitle.BACK_KEY))
        {
            if (_ItemSellStand.IsVisible)
            {
                _ItemSellStand.OnClickCancel();
            }
            else if (_ItemBuyStand.IsVisible)
            {
                _ItemBuyStand.OnClickCancel();
            }
            else
            {
                OnClickClose();
            }
        }
    }

    /// <summary>
    /// Turning the toggle on adds the current item to favourites and turning it off removes it. The
    /// server reply in DoResponse decides whether the change sticks.
    /// </summary>
    public void OnToggleBookmark(UIToggle toggle)
    {
        if (toggle.value)
        {
            StartCoroutine(DoSetBookmark(Favorites.ADD));
        }
        else
        {
            StartCoroutine(DoSetBookmark(Favorites.REMOVE));
        }
    }

    public void OnToggleBookmarkadas(UIToggle toggle)
    {
    }

    /// <summary>
    /// Posts the selected character's parameters, plus ItemClass and the numeric Favorites value,
    /// to the favourites URL. The request Tag records add versus remove, so OnResponse and
    /// DoResponse know which branch to run when the callback arrives.
    /// </summary>
    public System.Collections.IEnumerator DoSetBookmark(Favorites type)
    {
        var request = new HTTPRequest(new System.Uri(Context.Instance.URL_FAVORITES_ITEM),
            HTTPMethods.Post, OnResponse);
        request.DisableCache = true;
        request.Tag = type == Favorites.ADD ? RequestTag.FAVORITE_ADD_ITEM : RequestTag.FAVORITE_REMOVE_ITME;
        request.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
        // The form starts from the selected character's parameters, so a character has to be
        // selected for the request to be built.
        var form = CharacterManager.Instance.GetSelectedCharatectParams();
        form.AddField("ItemClass", _CurrentItem.ItemContainer.ItemClass);
        form.AddField("Type", ((int) type).ToString());
        request.SetFields(form);
        request.Send();

        if (Debug.isDebugBuild)
        {
            Debug.Log(request.Uri + "@@" + ((int) type));
        }

        // Yields on the request itself, since BestHTTP requests are enumerators, so this coroutine
        // ends when the request completes. The result is handled in the OnResponse callback, not
        // here.
        yield return StartCoroutine(request);
    }

    /// <summary>
    /// Reads ErrorCode and ErrorMessage from the JSON body. On success the cached favourites under
    /// FAVORITE_GET_ITEM are updated: an add appends the item container, and a remove finds the
    /// entry with the same ItemClass, removes it and stores the list back.
    /// </summary>
    private void DoResponse(RequestTag tag, HTTPResponse res)
    {
        var strJSON = res.DataAsText;
        var dicJSON = JSONNode.Parse(strJSON);

        if (Debug.isDebugBuild)
        {
            Debug.Log("ItemInfomation Response ->>" + strJSON);
        }

        int nErrorCode = dicJSON["ErrorCode"].AsInt;
        string strErrorMessage = dicJSON["ErrorMessage"].Value;

        if (nErrorCode == HTTPHelper.ERR_CODE_OK)
        {
            switch (tag)
            {
                case RequestTag.FAVORITE_ADD_ITEM:
                    Toast.Show(1, string.Format(Localization.Get("add_bookmark_ok"), _CurrentItem.ItemContainer.ItemName));
                    DataStructs.AddItem(RequestTag.FAVORITE_GET_ITEM, _CurrentItem.ItemContainer);
                    break;
                case RequestTag.FAVORITE_REMOVE_ITME:
                    Toast.Show(1, string.Format(Localization.Get("remove_bookmark_remove"), _CurrentItem.ItemContainer.ItemName));
                    var listItemContainers = DataStructs.Get<List<Itemcontainer>>(RequestTag.FAVORITE_GET_ITEM);
                    // Entries are matched by ItemClass string equality, the same key used when
                    // OnSetItemInfomation sets the toggle.
                    int index = listItemContainers.FindIndex(s => s.ItemClass.CompareTo(_CurrentItem.ItemContainer.ItemClass) == 0);
                    listItemContainers.RemoveAt(index);
                    DataStructs.Add(listItemContainers, RequestTag.FAVORITE_GET_ITEM);
                    break;
            }
        }
        else
        {
            // On a server error the toggle is switched back off if it was on, so it does not show
            // a bookmark that was not saved. The server's message is then shown in a system alert.
            if (_tgBookmark.value)
            {
                _tgBookmark.Set(false);
            }
            CAlret.CreateAlretSystemError(strErrorMessage);
        }
    }

    /// <summary>
    /// Maps the request state to an outcome. Only a finished, successful response reaches
    /// DoResponse. A finished non-success or an Error shows a generic system error, and a timeout
    /// shows the network alert with the URI. Any other state falls through without an alert.
    /// </summary>
    void OnResponse(HTTPRequest req, HTTPResponse res)
    {
        switch (req.State)
        {
            case HTTPRequestStates.Finished:
                if (res.IsSuccess)
                {
                    DoResponse((RequestTag) req.Tag, res);
                }
                else
                {
                    CAlret.CreateAlretSystemError(string.Empty);
                }
                break;
            case HTTPRequestStates.Error:
                CAlret.CreateAlretSystemError(string.Empty);
                break;
            case HTTPRequestStates.TimedOut:
                CAlret.CreateAlretNetowrkNotGood(req.Uri + "");
                break;
        }
    }


    /// <summary>
    /// Coroutine that fills every section from item. Passing an inventory state drives the register
    /// group, lock sprite and expiry label, and it is needed for the seller line to show. Without
    /// one, the register group is hidden, the bookmark toggle is shown, and the container is added
    /// to the late search list. isMyItem only suppresses the buy stand.
    /// </summary>
    public System.Collections.IEnumerator OnSetItemInfomation(TradeItem item, SInventory? inventory = null, bool isMyItem = false)
    {

        _CurrentItem = item;

        if (inventory != null)
        {
            _CurrentInventoryState = inventory.Value;

            // An untradeable item hides the register group unless its Part is 99; with Part 99
            // registration stays available.
            if (_CurrentInventoryState.IsTradeable == false && _CurrentInventoryState.Part != 99)
            {
                _RegisterGroup.SetActive(false);
                _lbTradeble.text = Localization.Get("tip_trade_tradeable");
            }
            else
            {
                _RegisterGroup.SetActive(true);
                _ItemSellStand.SetCurrentItem(_CurrentItem, _CurrentInventoryState);
            }

            // A lock overrides the check above: the register group is hidden and the lock sprite
            // is shown, whatever the tradeability.
            if (item.ItemLocked)
            {
                _RegisterGroup.SetActive(false);
                _spItemlock.gameObject.SetActive(true);
                _lbTradeble.text = Localization.Get("tip_trade_tradeable");
            }
            else
            {
                _spItemlock.gameObject.SetActive(false);
            }

            if (string.IsNullOrEmpty(_CurrentInventoryState.ExpireDateDesc))
            {
                _lbExpireDate.gameObject.SetActive(false);
            }
            else
            {
                _lbExpireDate.gameObject.SetActive(true);
                // The date is also written into item.ExpirableDesc because the ExpirableDesc check
                // further down runs after this block. Without it, that check would hide the label
                // again.
                _lbExpireDate.text = item.ExpirableDesc = _CurrentInventoryState.ExpireDateDesc;
            }
        }
        else
        {
            _RegisterGroup.SetActive(false);
        }

        if (item.IsEmbeddedItem)
        {
            _spEmbedd.gameObject.SetActive(true);
        }
        else
        {
            _spEmbedd.gameObject.SetActive(false);
        }

        // Replaces any tradeable tip set above when Tradable or Expirable is positive.
        if (item.Tradable > 0 || item.Expirable > 0)
        {
            _lbTradeble.text = Localization.Get("tip_trade_tradeable_2");
        }

        if (!string.IsNullOrEmpty(item.ExpirableDesc))
        {
            _lbExpireDate.gameObject.SetActive(true);
            _lbExpireDate.text = item.ExpirableDesc;
        }
        else
        {
            _lbExpireDate.gameObject.SetActive(false);
        }

        // The buy stand appears only for items with a positive TID that are not the viewer's own.
        if (item.TID > 0 && !isMyItem)
        {
            _ItemBuyStand.gameObject.SetActive(true);
            _ItemBuyStand.SetCurrentItem(_CurrentItem);
        }
        else
        {
            _ItemBuyStand.gameObject.SetActive(false);
        }

        // The name color comes from the rarity hex string. The count shows only above 1, so a
        // single item leaves the label empty.
        _lbItemName.color = Utils.HexToColor(item.ItemRarity);
        _lbItemName.text = item.ItemContainer.ItemName;
        _lbItemCount.text = item.ItemCount > 1 ? item.ItemCount.ToString() : string.Empty;

        // Uses the cached icon texture when there is one; otherwise it starts a download that
        // fills _IconTextrue.
        if (item.ItemContainer.Icon != null)
        {
            _IconTextrue.mainTexture = item.ItemContainer.Icon;
        }
        else
        {
            StartCoroutine(item.ItemContainer.StartItemIconTextureDownload(_IconTextrue));
        }

        // For example, RequiredLevel 30 gives "30Lv.".
        _lbLevel.text = string.Format("{0}Lv.", item.RequiredLevel);

        // Uses DestroyImmediate because Destroy waits until the end of the frame, and the old
        // stars would still be children when Reposition lays out the new ones. One star is added
        // per QUALITY point, so QUALITY 3 gives three stars.
        foreach (var child in _Starts.GetChildList())
        {
            NGUITools.DestroyImmediate(child.gameObject);
        }

        var nStarCount = item.QUALITY;

        for (var i = 0; i < nStarCount; i++)
        {
            NGUITools.AddChild(_Starts.gameObject, _StarPrefab);
        }

        _Starts.Reposition();

        // StoreSellPrice has to parse as an int. The n0 format adds group separators with no
        // decimals, so 1234567 becomes 1,234,567 under an English culture.
        _lbSellPrice.text = int.Parse(item.StoreSellPrice).ToString("n0");

        // The literal text "null" counts as no name. The seller line shows only when there is a
        // name and an inventory state was passed.
        if (string.IsNullOrEmpty(item.CharacterName) || item.CharacterName.CompareTo("null") == 0)
        {
            _lbSeller.gameObject.SetActive(false);
        }
        else if (inventory == null)
        {
            _lbSeller.gameObject.SetActive(false);
        }
        else
        {
            _lbSeller.gameObject.SetActive(true);
            _lbSeller.text = string.Format("{0} : {1}", Localization.Get("seller"), item.CharacterName);
        }

        if (string.IsNullOrEmpty(item.QulaityCreator) || item.QulaityCreator.CompareTo("null") == 0)
        {
            _lbCreator.gameObject.SetActive(false);
        }
        else
        {
            _lbCreator.gameObject.SetActive(true);

            // Strips the parentheses from the creator text, so "(abc)" becomes "abc". A value that
            // was only "()" ends up empty, and the label is hidden.
            var strCreator = item.QulaityCreator.Replace(")", string.Empty).Replace("(", string.Empty);

            if (string.IsNullOrEmpty(strCreator))
            {
                _lbCreator.gameObject.SetActive(false);
            }
            else
            {
                _lbCreator.text = string.Format("{0} : {1}", Localization.Get("creator"), strCreator);
            }
        }

        if (string.IsNullOrEmpty(item.CharacterName))
        {
            _lbWeight.gameObject.SetActive(false);
        }
        else
        {
            _lbWeight.gameObject.SetActive(false);
            _lbWeight.text = string.Format("{0} : {1}{2}", Localization.Get("weight"), item.Weight, Localization.Get("stone"));
        }

        // A detail of "0" counts as none. Escaped "\n" sequences in the text become real line
        // breaks.
        if (string.IsNullOrEmpty(item.ItemDetailDesc) || item.ItemDetailDesc.CompareTo("0") == 0)
        {
            _ItemDetail.gameObject.SetActive(false);
        }
        else
        {
            _ItemDetail.gameObject.SetActive(true);
            _ItemDetail.GetComponentInChildren<UILabel>().text = item.ItemDetailDesc.Replace("\\n", "\n");
        }

        if (string.IsNullOrEmpty(item.SKillEnhanceDesc))
        {
            _SkillEnhace.gameObject.SetActive(false);
        }
        else
        {
            _SkillEnhace.gameObject.SetActive(true);

            // The labels are told apart by their GameObject names, lbEnhanceRank and
            // lbEnhanceDesc. A label with any other name is left unset.
            var labels = _SkillEnhace.GetComponentsInChildren<UILabel>();

            foreach (var label in labels)
            {
                if (label.name.CompareTo("lbEnhanceRank") == 0)
                {
                    label.text = string.Format("[A0522D]{0}[-]{1}", item.SkillEnhanceRank, Localization.Get("rank"));
                }
                if (label.name.CompareTo("lbEnhanceDesc") == 0)
                {
                    label.text = item.SKillEnhanceDesc;
                }
            }
        }

        if (string.IsNullOrEmpty(item.TotalStat))
        {
            _lbTotalStat.gameObject.SetActive(false);
        }
        else
        {
            _lbTotalStat.gameObject.SetActive(true);
            _lbTotalStat.text = item.TotalStat;
        }

        if (item.Abilitys == null || string.IsNullOrEmpty(item.Abilitys.Name))
        {
            _lbAbility.gameObject.SetActive(false);
        }
        else
        {
            _lbAbility.gameObject.SetActive(true);
            // Uses NGUI color tags: a dash and the ability name on the first line, then the
            // description on an indented second line.
            _lbAbility.text = string.Format("[666666]-[-] [6A8E6F]{0}[-]\n   [666666]{1}[-]", item.Abilitys.Name,
                item.Abilitys.Desc);
        }

        if (string.IsNullOrEmpty(item.SpiritInjection))
        {
            _SpiritInjection.gameObject.SetActive(false);
        }
        else
        {
            _SpiritInjection.gameObject.SetActive(true);
            // A positive SpiritInjectionValue uses one color tag and zero or less uses another;
            // the text is the same.
            if (item.SpiritInjectionValue > 0)
            {
                _SpiritInjection.GetComponentInChildren<UILabel>().text = string.Format("[205174]{0}",
                    item.SpiritInjection);
            }
            else
            {
                _SpiritInjection.GetComponentInChildren<UILabel>().text = string.Format("[E66619]{0}",
                    item.SpiritInjection);
            }
        }

        // Builds the requirements line. Each non-empty requirement is appended as tagged text
        // followed by ",[-]", and the two color tags alternate from entry to entry.
        var strFormat = new System.Text.StringBuilder();

        if (!string.IsNullOrEmpty(item.ClassRestriction))
        {
            strFormat.Append("[149AB3]").Append(item.ClassRestriction).Append(",[-]");
        }

        if (!string.IsNullOrEmpty(item.RequiredLevelDesc))
        {
            strFormat.Append("[666666]").Append(item.RequiredLevelDesc).Append(",[-]");
        }

        if (!string.IsNullOrEmpty(item.RequiredSkill))
        {
            strFormat.Append("[149AB3]").Append(item.RequiredSkill).Append(",[-]");
        }

        if (!string.IsNullOrEmpty(item.EnhanceMaxLevel))
        {
            strFormat.Append("[666666]").Append(item.EnhanceMaxLevel).Append(",[-]");
        }

        if (!string.IsNullOrEmpty(item.QulityMaxLevel))
        {
            strFormat.Append("[149AB3]").Append(item.QulityMaxLevel).Append(",[-]");
        }

        if (!string.IsNullOrEmpty(item.EnchantMaxLevel))
        {
            strFormat.Append("[666666]").Append(item.EnchantMaxLevel).Append(",[-]");
        }

        if (!string.IsNullOrEmpty(item.EnchantConstraint))
        {
            strFormat.Append("[149AB3]").Append(item.EnchantConstraint).Append(",[-]");
        }

        if (strFormat.Length > 0)
        {
            _Required.gameObject.SetActive(true);
            // Removes the last four characters, which are the ",[-]" after the final entry, so the
            // line has no trailing comma. For example, "[149AB3]A,[-][666666]B,[-]" becomes
            // "[149AB3]A,[-][666666]B".
            strFormat.Length -= 4;
            _Required.GetComponentInChildren<UILabel>().text = strFormat.ToString();
        }
        else
        {
            _Required.gameObject.SetActive(false);
        }

        // A null or empty color string hides the color table, and a whitespace-only one is hidden
        // by the final else.
        if (string.IsNullOrEmpty(item.ItemColorCMYK))
        {
            _Colors.gameObject.SetActive(false);
        }
        else if (item.ItemColorCMYK.Trim().Length > 0)
        {
            _Colors.gameObject.SetActive(true);

            _ColorDetailDesc.gameObject.SetActive(false);

            foreach (var child in _Colors.GetChildList())
            {
                NGUITools.DestroyImmediate(child.gameObject);
            }

            // The hex and RGB lists are split on commas and paired by index, so IconColorRGB needs
            // at least as many entries as ItemColorCMYK.
            var strColorHex = item.ItemColorCMYK.Split(',');
            var strColorRGB = item.IconColorRGB.Split(',');

            // With a DyeColor, only the first color is shown, as swatch 1. ItemDetailDesc is then
            // used as a format string with DyeColor as {0}, and ItemDesc, when present, fills the
            // color description.
            if (!string.IsNullOrEmpty(item.DyeColor))
            {
                if (strColorHex[0].CompareTo("-1") == 0)
                {
                    _Colors.gameObject.SetActive(false);
                }

                var color =
                    NGUITools.AddChild(_Colors.gameObject, _ColorPrefab).GetComponent<ItemColor>();
                color.SetColor(1, strColorHex[0], strColorRGB[0]);
                _ItemDetail.GetComponentInChildren<UILabel>().text = string.Format(item.ItemDetailDesc, item.DyeColor);

                if (!string.IsNullOrEmpty(item.ItemDesc))
                {
                    _ColorDetailDesc.gameObject.SetActive(true);
                    _ColorDetailDesc.GetComponentInChildren<UILabel>().text = item.ItemDesc;
                }
            }
            else
            {
                // Otherwise there is one swatch per hex entry, numbered from 1, so "a,b,c" gives
                // swatches 1, 2 and 3.
                for (int i = 0, n = strColorHex.Length; i < n; i++)
                {
                    var color =
                        NGUITools.AddChild(_Colors.gameObject, _ColorPrefab).GetComponent<ItemColor>();
                    color.SetColor(i + 1, strColorHex[i], strColorRGB[i]);
                }
            }

            _Colors.Reposition();
        }
        else
        {
            _Colors.gameObject.SetActive(false);
        }

        // A MaxDurability of 0 hides the durability line.
        if (item.MaxDurability == 0)
        {
            _lbDurability.gameObject.SetActive(false);
        }
        else
        {
            _lbDurability.gameObject.SetActive(true);
            _lbDurability.text = string.Format("{0} : {1}", Localization.Get("durability"), item.MaxDurability);
        }


        // Each gem adds lines that end in a line break. An enabled gem adds one dash line with its
        // description; any other gem adds its name and an indented stat line.
        if (item.GemInfos == null || item.GemInfos.Count <= 0)
        {
            _GemInfo.gameObject.SetActive(false);
        }
        else
        {
            _GemInfo.gameObject.SetActive(true);

            var strGems = new System.Text.StringBuilder();

            foreach (var gem in item.GemInfos)
            {
                if (gem.IsEnable)
                {
                    strGems.Append("[666666]-[-] ").Append("[205174]").Append(gem.Desc).Append("[-]").AppendLine();
                }
                else
                {
                    strGems.Append("[666666]-[-]")
                        .Append("[205174]")
                        .Append(gem.Name)
                        .Append("[-]")
                        .AppendLine()
                        .Append("   ")
                        .Append("[666666]")
                        .Append(gem.Stat)
                        .Append("[-]")
                        .AppendLine();
                }
            }
            // Trims one character from the end, the last character of the final line break.
            strGems.Length--;

            _GemInfo.GetComponentInChildren<UILabel>().text = strGems.ToString();
        }

        if (item.Combinations == null || item.Combinations.Count <= 0)
        {
            _Combinations.gameObject.SetActive(false);
        }
        else
        {
            var strFormatter = new System.Text.StringBuilder();

            _Combinations.gameObject.SetActive(true);
            foreach (var c in item.Combinations)
            {
                strFormatter.Append("[666666]-[-] ")
                    .Append("[205174]")
                    .Append(c.Name)
                    .Append("[-]")
                    .AppendLine()
                    .Append("   ")
                    .Append("[666666]")
                    .Append(c.Stat)
                    .Append("[-]")
                    .AppendLine();
                // A combination that has an ability adds a starred line with its name, followed by
                // an indented description.
                if (c.Ability != null)
                {
                    strFormatter.AppendFormat("[666666]*[-] [356348FF]{0}[-]\n   [666666]{1}[-]", c.Ability.Name, c.Ability.Desc).AppendLine();
                }
            }

            strFormatter.Length--;
            _Combinations.GetComponentInChildren<UILabel>().text = strFormatter.ToString();
        }

        if (item.Prefix == null || string.IsNullOrEmpty(item.Prefix.Name))
        {
            _Prefix.gameObject.SetActive(false);
        }
        else
        {
            _Prefix.gameObject.SetActive(true);
            var labels = _Prefix.GetComponentsInChildren<UILabel>();

            // The prefix labels are matched by GameObject name. The rank label combines the
            // description, the rank number and the localized "rank" word.
            foreach (var label in labels)
            {
                if (label.name.CompareTo("lbPrefixEnchantRank") == 0)
                {
                    label.text = string.Format("[666666]{0}[-][A0522D]{1}[-][666666]{2}", item.Prefix.Desc,
                        item.Prefix.Rank, Localization.Get("rank"));
                }
                if (label.name.CompareTo("lbPrefixEnchantName") == 0)
                {
                    label.text = item.Prefix.Name;
                }
                if (label.name.CompareTo("lbPrefixEnchantDesc") == 0)
                {
                    var strFormatter = new System.Text.StringBuilder();

                    foreach (var stat in item.Prefix.GetEnchantStats())
                    {
                        strFormatter.Append("[666666]-[-]").Append("[205174]").Append(stat.StatDesc).AppendLine();
                    }
                    // Drops one trailing character from the final line break of the stat list.
                    strFormatter.Length--;

                    label.text = strFormatter.ToString();
                }
            }
        }

        if (item.Suffix == null || string.IsNullOrEmpty(item.Suffix.Name))
        {
            _Suffix.gameObject.SetActive(false);
        }
        else
        {
            _Suffix.gameObject.SetActive(true);
            var labels = _Suffix.GetComponentsInChildren<UILabel>();
            foreach (var label in labels)
            {
                // The suffix labels are matched by their own names, which differ in pattern from
                // the prefix label names.
                if (label.name.CompareTo("lblbSuffixRank") == 0)
                {
                    label.text = string.Format("[666666]{0}[-][A0522D]{1}[-][666666]{2}", item.Suffix.Desc,
                        item.Suffix.Rank, Localization.Get("rank"));
                }
                if (label.name.CompareTo("lblbSuffixName") == 0)
                {
                    label.text = item.Suffix.Name;
                }
                if (label.name.CompareTo("lbSuffixDesc") == 0)
                {
                    var strFormatter = new System.Text.StringBuilder();

                    foreach (var stat in item.Suffix.GetEnchantStats())
                    {
                        strFormatter.Append("[666666]-[-]").Append("[205174]").Append(stat.StatDesc).AppendLine();
                    }
                    strFormatter.Length--;

                    label.text = strFormatter.ToString();
                }
            }
        }

        if (item.SetItems == null || item.SetItems.Count <= 0)
        {
            _SetItem.gameObject.SetActive(false);
        }
        else
        {
            var strFormatter = new System.Text.StringBuilder();

            // The set bonus text starts with a header line, followed by one line per set entry.
            strFormatter.Append("[666666]- [-][205174]").Append(Localization.Get("set_bonus")).Append("[-]").AppendLine();

            _SetItem.gameObject.SetActive(true);
            foreach (var set in item.SetItems)
            {
                strFormatter.Append("[666666]").Append(set).AppendLine();
            }
            strFormatter.Length--;

            _SetItem.GetComponentInChildren<UILabel>().text = strFormatter.ToString();
        }

        // The growth section shows only when OriginalStat has text, and its whole text comes from
        // GetTextEnumerate.
        if (item.ItemGrowth == null || string.IsNullOrEmpty(item.ItemGrowth.OriginalStat))
        {
            _Growth.gameObject.SetActive(false);
        }
        else
        {
            _Growth.gameObject.SetActive(true);
            _Growth.GetComponentInChildren<UILabel>().text = item.ItemGrowth.GetTextEnumerate();
        }

        if (Debug.isDebugBuild)
        {
            Debug.Log(item.ItemContainer.ItemName + "@@" + item.Antibind +
                      "@@" + item.MaxAntibind + "@@" + item.TradeRestirction);
        }

        // The label shows only with a valid count (Antibind not below 0, not above a positive
        // maximum) and no trade restriction, and is hidden otherwise. The remaining count is
        // MaxAntibind minus Antibind, for example 5 - 3 = 2, and 0 shows the "none left" text.
        _lbAntibind.gameObject.SetActive(false);
        if (item.Antibind > -1 && item.MaxAntibind >= item.Antibind && item.MaxAntibind > 0)
        {
            int value = item.MaxAntibind - item.Antibind;

            if (item.TradeRestirction == 0)
            {
                _lbAntibind.gameObject.SetActive(true);
                if (value <= 0)
                {
                    _lbAntibind.text = "[672A17]" + Localization.Get("anymore_antbind");
                }
                else
                {
                    _lbAntibind.text = string.Format("[666666]{0} : {1}", Localization.Get("antbind"),
                        item.MaxAntibind - item.Antibind);
                }
            }
        }

        // The bookmark toggle is offered only when no inventory state was passed. It is set on if
        // any cached favourite has the same ItemClass, and each non-matching entry before that
        // match sets it off. A null or empty cache leaves the toggle as it was for the previous
        // item.
        if (inventory == null)
        {
            _tgBookmark.gameObject.SetActive(true);
            var containers = DataStructs.Get<List<Itemcontainer>>(RequestTag.FAVORITE_GET_ITEM);

            if(containers != null)
            {
                if (containers.Count > 0)
                {
                    foreach (var con in containers)
                    {
                        if (con.ItemClass.CompareTo(_CurrentItem.ItemContainer.ItemClass) == 0)
                        {
                            _tgBookmark.Set(true);
                            break;
                        }
                        else
                        {
                            _tgBookmark.Set(false);
                        }
                    }
                }
            }
            
            // Records the container in PrefsUserData's late search list, only in this case with no
            // inventory state.
            PrefsUserData.AddLateSearchList(_CurrentItem.ItemContainer);
        }
        else
        {
            _tgBookmark.gameObject.SetActive(false);
        }

        // Waits one frame before laying out the outer table, so that it repositions after the
        // activation and text changes above have taken effect.
        yield return null;

        _Offset.Reposition();
    }
}
