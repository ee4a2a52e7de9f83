/*
 * Shows one alarm entry: its title, its content, and a web icon only when the entry has a link.
 * Rows with a link slide sideways when clicked. Clicking a row first slides every other open row
 * in the same UITable back to x=310. It then toggles this row between x=160, which reveals the
 * detail button, and x=310. The detail button opens a two-button alert that carries the link, and
 * confirming it opens the link outside the app.
 */
using UnityEngine;

public class EventAlramItem : MonoBehaviour {

	[SerializeField] UILabel _lbTitle;

	[SerializeField] UILabel _lbContent;

	[SerializeField] UISprite _spFinished;

	[SerializeField] UISprite _spRowback;

	[SerializeField] UISprite _spWebIcon;

	[SerializeField] UIButton _btnDetailView;

	/// <summary>
	/// True while the row is slid open to x=160. OnClickRow on other rows reads this flag to decide
	/// which rows to close.
	/// </summary>
	bool IsClickble = false;

	public SEventAlramItem _CurrentItem {get; private set;}
	
	public void SetItem(SEventAlramItem item, GameObject parent)
	{
		_CurrentItem = item;
		_lbTitle.text = item.Title;
		// Only TYPE_1 and TYPE_2 set the content. Any other type leaves the label with whatever
		// text it already had.
		if(item.ItemType == SEventAlram.Types.TYPE_1)
		{
			_lbContent.text = item.Content;
		}
		else if (item.ItemType == SEventAlram.Types.TYPE_2)
		{
			// TYPE_2 content gets one trailing newline, so "abc" becomes "abc\n".
			string str = string.Format("{0}\n", item.Content);
			_lbContent.text = str;
		}
		
		if(!string.IsNullOrEmpty(_CurrentItem.Link))
		{
			_spWebIcon.gameObject.SetActive(true);
		}
		else
		{
			_spWebIcon.gameObject.SetActive(false);
		}
	}
	
	public void OnClickDetailView()
	{
		if(Debug.isDebugBuild)
			Debug.Log(_CurrentItem.Title+"<-TITLE LINK ->"+_CurrentItem.Link);

		// An entry without a link does nothing when clicked.
		if(!string.IsNullOrEmpty(_CurrentItem.Link))
		{
			CAlret.CreateAlret(PrefabTypes.Alret_TwoButton)
			.SetTitle(Localization.Get("Notice"))
				.SetMessage(Localization.Get("event_open_external"))
				.SetEventListener(OnAlretEvent).SetPostString(_CurrentItem.Link).GetComponentInChildren<CWindow>().OnShowAnimateAlpha(true);
		}
	}
	
	public void OnAlretEvent(GameObject go, bool isPosi)
	{
		if(isPosi)
		{
			// The URL comes back from the alert's PostString, which OnClickDetailView set, rather
			// than from _CurrentItem.
			string s = go.GetComponent<CAlret>().PostString;
			Application.OpenURL(s);
		}
	}

	public void DisableRow()
	{
		SpringPosition.Begin(gameObject, new Vector3(310f, gameObject.transform.localPosition.y), 12f);
		IsClickble = false;
	}
	
	public void OnClickRow()
	{
		// Rows without a link never slide or close other rows.
		if(!string.IsNullOrEmpty(_CurrentItem.Link))
		{

			Transform t = gameObject.GetComponentInParent<UITable>().transform;
			if(t != null)
			{
				EventAlramItem[] items = t.GetComponentsInChildren<EventAlramItem>();
				if(items != null)
				{
					foreach (EventAlramItem item in items) 
					{
						if(item.IsClickble)
						{
							// This row is skipped here, so the toggle below alone decides its
							// state.
							if(!item.gameObject.Equals(gameObject))
							{
								item.DisableRow();
							}
						}
					}
				}
			}

			if(!IsClickble)
			{
				// Before opening, the detail button's sprite is stretched to the row background's
				// height and moved to the background's y, so it covers the full row.
				UISprite sp = _btnDetailView.GetComponentInChildren<UISprite>();
				sp.height = _spRowback.height;
				Vector3 pos = _btnDetailView.transform.localPosition;
				float y = _spRowback.transform.localPosition.y;
				_btnDetailView.transform.localPosition = new Vector3(pos.x, y, pos.z);
				SpringPosition.Begin(gameObject, new Vector3(160f, gameObject.transform.localPosition.y), 12f);
				IsClickble = true;
			}
			else
			{
				SpringPosition.Begin(gameObject, new Vector3(310f, gameObject.transform.localPosition.y), 12f);
				IsClickble = false;
			}
		}
	}
}
