/*
 * Loads the selected character's bookmarked items into an NGUI table, then shows each row's
 * current price range. InitList clears the table and runs DoGetAPIData, which sends two POST
 * requests one after the other: first the favorites list, then the prices for those item classes.
 * Both requests use OnResponse as their callback. DoResponse parses each body by request tag into
 * _CurrentItems or _CurrentPrices, and DoGetAPIData reads those fields after each wait.
 * CloseRequest detaches and disposes the pending request when the loading toast is dismissed or
 * the object is destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;
using SimpleJSON;

public class BookMarkList : MonoBehaviour {
	[SerializeField]
	private UITable Offset;

	public HTTPRequest  _CurrentRequest { get; private set; }

	private List<Itemcontainer> _CurrentItems;
	private List<ItemPrice> _CurrentPrices;

	[SerializeField]
	private UILabel _lbNotListItem;

	public IEnumerator InitList()
	{
		// Old rows are destroyed immediately, so the later GetChildList and Reposition calls see
		// only the rows built by this run.
		foreach( Transform t in Offset.GetChildList() )
		{
			NGUITools.DestroyImmediate( t.gameObject );
		}

		yield return StartCoroutine( DoGetAPIData() );
	}

	private void CloseRequest()
	{
		if( _CurrentRequest != null )
		{
			// The callback is cleared first so that a late response can no longer reach OnResponse
			// once the request is disposed.
			_CurrentRequest.Callback = null;
			_CurrentRequest.Clear();
			_CurrentRequest.Dispose();

		}

		LoadingToast.UnHideEventListener();
	}

	private void OnLoadingToastHide()
	{
		CloseRequest();
	}

	private void OnDestroy()
	{
		CloseRequest();
	}

	IEnumerator DoGetAPIData()
	{
		LoadingToast.Show(OnLoadingToastHide);

		// The tag set below is what OnResponse hands to DoResponse to choose how the body is
		// parsed.
		_CurrentRequest = new HTTPRequest(new System.Uri(Context.Instance.URL_FAVORITES_ITEM), HTTPMethods.Post, OnResponse);
		_CurrentRequest.DisableCache = true;
		_CurrentRequest.Tag = RequestTag.FAVORITE_GET_ITEM;
		_CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
		
		WWWForm form = CharacterManager.Instance.GetSelectedCharatectParams();
		form.AddField("Type" , "1");

		_CurrentRequest.SetFields(form);
		_CurrentRequest.Send();

		if( Debug.isDebugBuild )
			Debug.Log( "URL : " + _CurrentRequest.Uri + "Request Field : " + "Type" + 1 );
		// The code after this wait relies on DoResponse having filled _CurrentItems; after a
		// failed request the field keeps whatever value it held before.
		yield return StartCoroutine(_CurrentRequest);
		

		GameObject prefab = PrefabManager.Instance.GetPrefab(PrefabTypes.BookmarkItem);
		
		JSONClass rootNode = new JSONClass();
		
		if(_CurrentItems != null && _CurrentItems.Count > 0)
		{
			_lbNotListItem.gameObject.SetActive(false);

			JSONArray array = new JSONArray();
			
			// Reverse works in place, so both the rows and the price query follow the reversed
			// order of the received list.
			_CurrentItems.Reverse();
			
			foreach( Itemcontainer now in _CurrentItems )
			{
				BookMarkItem item = NGUITools.AddChild(Offset.gameObject, prefab).GetComponent<BookMarkItem>();
				
				StartCoroutine( item.SetItem( now ) );
				
				JSONClass node = new JSONClass();
				node.Add("ItemClass", new JSONData(now.ItemClass));
				
				array.Add(node);
			}
			
			Offset.Reposition();
			
			// The price request body takes the form {"Items":[{"ItemClass":...},...]}, with one
			// object per bookmarked row.
			rootNode.Add("Items", array);
			
			_CurrentRequest = new HTTPRequest(new System.Uri(Context.Instance.URL_GET_PRICE), HTTPMethods.Post, OnResponse);
			_CurrentRequest.DisableCache = true;
			_CurrentRequest.Tag = RequestTag.ITEMCLASS_BY_CURRENT_PRICE;
			_CurrentRequest.AddHeader(HTTPHelper.HEADER_USER_AGENT, HTTPHelper.UserAgent);
			
			form = CharacterManager.Instance.GetSelectedCharatectParams();
			form.AddField("Items" , rootNode.ToString());
			
			_CurrentRequest.SetFields(form);
			_CurrentRequest.Send();
			
			yield return StartCoroutine(_CurrentRequest);
		}else
		{
			// A null or empty favorites list shows the "not_bookmark" text and ends the coroutine
			// without asking for prices.
			_lbNotListItem.gameObject.SetActive(true);
			_lbNotListItem.text = Localization.Get("not_bookmark");
			yield break;
		}

		if( _CurrentPrices != null && _CurrentPrices.Count > 0 )
		{
			List< Transform > TransformSet = Offset.GetChildList();

			foreach( ItemPrice price in _CurrentPrices )
			{
				// Rows are matched through ItemContainerListItem.ToString, which returns the row's
				// item class, so every row with that class receives the same high and low price.
				var finds = TransformSet.FindAll( i => i.GetComponent<ItemContainerListItem>().ToString().CompareTo( price.OrignalItemClass ) == 0 ).ToArray();

				foreach( var item in finds )
				{
					BookMarkItem bi = item.GetComponent<BookMarkItem>();
					bi.SetPrice( price.HighPrice , price.LowestPrice );
				}
			}

			// SetDontKnowPrice only writes rows whose price text is still empty, so rows priced in
			// the loop above keep their values.
			foreach( Transform Trans in TransformSet )
			{
				ItemContainerListItem Item = Trans.GetComponent<ItemContainerListItem>();
				Item.SetDontKnowPrice();
			}
		}
	}

	void DoResponse( RequestTag tag , HTTPResponse res )
	{
		string Data = res.DataAsText;
		
		JSONNode Result = JSONNode.Parse( Data );
		
		// When ErrorCode differs from ERR_CODE_OK, the server's ErrorMessage appears in a system
		// alert and nothing is parsed.
		int err = Result["ErrorCode"].AsInt;
		string msg = Result["ErrorMessage"].Value;
		
		if( err == HTTPHelper.ERR_CODE_OK )
		{
			switch( tag )
			{
			case RequestTag.FAVORITE_GET_ITEM:
				{
					JSONNode ListField = Result[ "Favorites"];
					_CurrentItems = new List<Itemcontainer>();

					foreach( JSONNode now in ListField.Childs )
					{
						_CurrentItems.Add( new Itemcontainer( now["ItemClass"].Value , now["ItemName"].Value , now["IconUrl"].Value ) );
					}
					DataStructs.Add<List<Itemcontainer>>( _CurrentItems , RequestTag.FAVORITE_GET_ITEM );
				}
				break;
			case RequestTag.ITEMCLASS_BY_CURRENT_PRICE:
				{
					JSONNode ListField = Result[ "Items"];
					
					_CurrentPrices = new List<ItemPrice>();
					
					foreach( JSONNode now in ListField.AsArray )
					{
						_CurrentPrices.Add( new ItemPrice( now["LowestPrice"].AsDouble , now["HighestPrice"].AsDouble ,now["ItemClass"].Value , now["ItemAttributeEx"].Value , now["AvgPrice"].AsDouble ) );
					}
				}
				break;
			}
		}
		else
		{
			CAlret.CreateAlretSystemError( msg,null );
		}
		
		LoadingToast.Hide();
	}

	void OnResponse( HTTPRequest req, HTTPResponse res )
	{
		// Every branch ends at LoadingToast.Hide; request states not listed here raise no alert.
		switch(req.State)
		{
		case HTTPRequestStates.Finished:
			
			if( res.IsSuccess )
			{			
				DoResponse( (RequestTag)req.Tag , res );
			}
			else
			{
				CAlret.CreateAlretSystemError( string.Empty,null );
			}
			
			break;
		case HTTPRequestStates.Error:
			{
				CAlret.CreateAlretSystemError( string.Empty,null );
			}
			break;
		case HTTPRequestStates.TimedOut:
			{
				CAlret.CreateAlretNetowrkNotGood(req.Uri.ToString() , null , string.Empty );						
			}
			break;
		}
		LoadingToast.Hide();
	}
}
