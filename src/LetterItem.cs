/*
 * LetterItem drives one attachment slot in the letter reader. Clear and SetEmptyItem reset the
 * slot. SetLetterItem fills it and then waits for its icon to download. OnClick shows a tooltip
 * with the item's name, anchored by the slot's position in the row.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LetterItem : MonoBehaviour 
{
	[SerializeField]private UISprite		_spEmptyItem;
	[SerializeField]private UISprite		_spBorder;
	[SerializeField]private UITexture		_iconTexture;
	[SerializeField]private UILabel			_lbItemCount;
	
	private int Index = -1;
	
	/// <summary>
	/// Maps a slot index to a tooltip pivot. Slot 0 anchors left, slot 4 anchors right, and slots 1
	/// to 3 anchor centre. Only indices 0 to 4 have entries.
	/// </summary>
	private static readonly Dictionary<int, UIWidget.Pivot> TOOL_PIVOT = 
		new Dictionary<int, UIWidget.Pivot>
	{
		{0, UIWidget.Pivot.Left  },
		{1  , UIWidget.Pivot.Center},
		{2  , UIWidget.Pivot.Center},
		{3  , UIWidget.Pivot.Center},
		{4  , UIWidget.Pivot.Right},
	};
	
	LetterDetail.LetterItem	_CurrentItem;

	public void Clear()
	{
		_spEmptyItem.spriteName = "04_post_read_item_bg2";
		_iconTexture.mainTexture = null;
		_lbItemCount.text = string.Empty;
		_CurrentItem = null;
	}
	
	/// <summary>
	/// A null item still overwrites the stored item and index, but leaves the widgets untouched.
	/// The count label is shown only for counts above one, so a count of 1 leaves it blank. The
	/// coroutine finishes only after the icon download does.
	/// </summary>
	public IEnumerator SetLetterItem( LetterDetail.LetterItem item , int index )
	{
		_CurrentItem = item;
		Index = index;
		
		if( (_CurrentItem != null) )
		{
			_spEmptyItem.gameObject.SetActive( true );
			_spEmptyItem.spriteName = "00_item_bg_g";
			_iconTexture.gameObject.SetActive( true );
			_lbItemCount.gameObject.SetActive( true );
			
			
			if( item.ItemCount > 1 )
			{
				_lbItemCount.text = string.Format( "{0}" , item.ItemCount );
			}
			else
			{
				_lbItemCount.text = string.Empty;
			}
			
			yield return StartCoroutine( StartTextureDownload());
		}
	}
	public void SetEmptyItem(){
		_spEmptyItem.gameObject.SetActive( true );
		_iconTexture.gameObject.SetActive( false );
		_lbItemCount.gameObject.SetActive( false);
	}
	public IEnumerator StartTextureDownload()
	{
		yield return StartCoroutine(_CurrentItem.ItemContainer.StartItemIconTextureDownload( _iconTexture ) );
	}
	
	
	/// <summary>
	/// Does nothing for a cleared or null slot. The tooltip is placed at the slot's local position.
	/// </summary>
	public void OnClick()
	{
		if( _CurrentItem != null )
		{
			Tooltip.Show( this.transform.localPosition, TOOL_PIVOT[Index] , _CurrentItem.ItemContainer.ItemName );
		}
	}
}
