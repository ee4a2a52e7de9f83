/*
 * Shows one trade listing as a reused list row: rarity-coloured name, count, level, quality stars,
 * price, seller, icon and status markers. OnSetItemData resets every visual it touches, because
 * the row can still show a previous listing. OnClickItem destroys any open ItemInfo window and
 * opens a new one for this listing.
 */
using UnityEngine;
using System.Linq;
using System;

public class TradeItemListItem : BaseListItem 
{
	[SerializeField]
	private UILabel _lbItemName;

	[SerializeField]
	private UILabel _lbItemCount;

	[SerializeField]
	private UILabel _lbLevel;

	[SerializeField]
	private UILabel _lbSeller;

	[SerializeField]
	private UILabel _lbSellPrice;

	[SerializeField]
	private UISprite [] _Starts;

	[SerializeField]
	private UITexture _IconTextrue;

	[SerializeField]
	private UITexture _IconTextrue2;

	[SerializeField]
	private UITable _StarOffset;

	[SerializeField]
	private UISprite _spBack;

	[SerializeField]
	private UISprite _spImpossibility;

	[SerializeField]
	private UISprite _spEmbedd;

	private TradeItem _CurrentItem;



	public override void OnStopedList ()
	{
		base.OnStopedList ();
	}

	public override void OnSetItemData (int index, object obj)
	{
		base.OnSetItemData (index, obj);
		_CurrentItem = (TradeItem)obj;


		_lbItemName.color = _CurrentItem.ItemRarity.HexToColor();
		_lbItemName.text = _CurrentItem.ItemContainer.ItemName;
		// A count of 1 or less leaves the label blank.
		_lbItemCount.text = _CurrentItem.ItemCount > 1 ? _CurrentItem.ItemCount.ToString() : string.Empty;


		// Cleared so a reused row does not show the previous icon while a download runs.
		_IconTextrue.mainTexture = null;
		_lbLevel.text = string.Format("{0}Lv.",_CurrentItem.RequiredLevel);

		// All stars are turned off, then the first QUALITY are turned on; QUALITY 3 with five
		// sprites lights the first three. QUALITY must not exceed the number of sprites.
		for(int i = 0, j = _Starts.Length;i<j;i++)
		{
			_Starts[i].enabled = false;
		}

		for(int i = 0,j = _CurrentItem.QUALITY; i< j; i++)
		{
			_Starts[i].enabled = true;
		}

		_StarOffset.Reposition();

		// "n0" adds group separators and no decimals, so 1234567 becomes "1,234,567" in an English
		// culture.
		_lbSellPrice.text = _CurrentItem.ItemPrice.ToString("n0");

		_lbSeller.text = _CurrentItem.CharacterName;

		GameCharacter character = CharacterManager.Instance.SeletedCharacter;
		// Restriction is a substring test against the selected character's class name, so a
		// character must be selected whenever a restriction is set.
		if(!string.IsNullOrEmpty(_CurrentItem.ClassRestriction) && !_CurrentItem.ClassRestriction.Contains(character.ClassName))
		{
			_spImpossibility.gameObject.SetActive(true);
		}
		else
		{
			_spImpossibility.gameObject.SetActive(false);
		}


		// A cached icon is used directly. Otherwise both textures are filled by download
		// coroutines that run on this row.
		if(_CurrentItem.ItemContainer.Icon != null)
		{
			_IconTextrue.mainTexture = _CurrentItem.ItemContainer.Icon;
		}
		else
		{
			StartCoroutine(_CurrentItem.ItemContainer.StartItemIconTextureDownload(_IconTextrue));
			StartCoroutine(_CurrentItem.ItemContainer.StartItemIconTextureDownload(_IconTextrue2));
		}


		if(_CurrentItem.IsEmbeddedItem)
		{
			_spEmbedd.gameObject.SetActive(true);
		}
		else
		{
			_spEmbedd.gameObject.SetActive(false);
		}
	}

	public void OnClickItem()
	{
		// Only one ItemInfo window exists at a time; the old one's parent is destroyed at once,
		// before the new one is created.
		CWindow removeTargetWindow = CWindow.Get(UIDS.ItemInfo);
		if(removeTargetWindow != null)
		{
			NGUITools.DestroyImmediate(removeTargetWindow.transform.parent.gameObject);
		}

		// When no item list is open, the row belongs to the SmartSearchResult window.
		CWindow current = CWindow.Get(UIDS.TradeItemList);
		if(current == null)
		{
			current = CWindow.Get(UIDS.SmartSearchResult);
		}

		CWindow window = CWindow.CreateWindow(current.transform.parent.gameObject, UIDS.ItemInfo);
		ItemInfomation info = window.GetComponentInParent<ItemInfomation>();

		StartCoroutine(info.OnSetItemInfomation(_CurrentItem));

		window.OnShowAnimateMove(true, new Vector3(0, -197, 0), 10f);
    }
}
