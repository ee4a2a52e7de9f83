/*
 * Shows one list row with an item's name, its downloaded icon and a price label that stays hidden
 * until SetPrice or SetDontKnowPrice fills it.
 */
using System;
using System.Collections;
using UnityEngine;
using BestHTTP;
using SimpleJSON;

public class ItemContainerListItem : MonoBehaviour {
	
	[SerializeField]
	private UILabel _lbName;
	[SerializeField]
	private UILabel _lbPrice;

	[SerializeField]
	private UITexture _iconTexutre;

	protected Itemcontainer _CurrentItem;

	
	// Use this for initialization
	void Start () {
		_lbPrice.text = string.Empty;
		_lbPrice.alpha = 0.0f;
	}
	
	public IEnumerator SetItem( Itemcontainer item )
	{
		_CurrentItem = item;
		_lbName.text = item.ItemName;
		yield return StartCoroutine( _CurrentItem.StartItemIconTextureDownload( _iconTexutre ) );
	}

	public void SetPrice( double high , double low )
	{
		// NGUI colour tags draw high in red and low in blue: 12000 and 9500 show as "12,000▲
		// 9,500▼".
		_lbPrice.text = string.Format( "[ff1e00]{0}▲[-] [1774b7]{1}▼[-]" , high.ToString( "n0" ) , low.ToString( "n0" ) );
		TweenAlpha.Begin( _lbPrice.gameObject,0.1f,1.0f );
	}

	public void SetDontKnowPrice()
	{
		// Only an empty label is filled, so a price already set by SetPrice is never overwritten.
		if( String.IsNullOrEmpty( _lbPrice.text ) )
		{
			string dont = Localization.Get( "dontknow" );

			_lbPrice.text = string.Format( "[ff1e00]{0}▲[-] [1774b7]{1}▼[-]" , dont , dont );
			TweenAlpha.Begin( _lbPrice.gameObject,0.1f,1.0f );
		}
	}
	
	public override string ToString()
	{
		// The list matches rows to prices through this value, so SetItem must run before any
		// lookup.
		return _CurrentItem.ItemClass;
	}
}
