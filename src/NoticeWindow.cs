/*
 * Builds a carousel of notice items and slides its panel between them. OnStart shuffles the cached
 * notices, or uses one built-in placeholder when none are cached, rebuilds one child per notice
 * under the offset table and lays them out; MovePrev and MoveNext then step the panel a fixed
 * width, wrapping at both ends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BestHTTP;

public class NoticeWindow : MonoBehaviour {
	[SerializeField]	private Transform _Panel;
	[SerializeField]	private GameObject _Offset;

	Vector3 _panelPos;
	int _currentIdx;
	private GameObject[] _NoticeItem;
	int _count;
	int width = 580;
	float pwidth = 20f;

	public IEnumerator OnStart() {
		_panelPos = _Panel.localPosition;

		List<Notice> notices = DataStructs.Get<List<Notice>>(RequestTag.NOTICE);

		if(notices != null && notices.Count > 0) {
			System.Random rnd = new System.Random();
			// Ordering by a random key per element gives a new shuffle each time OnStart runs.
			notices = notices.OrderBy(a=>rnd.Next()).ToList();
		} else {
			notices = new List<Notice>();
			notices.Add(new Notice(Localization.Get("mabinogi_heores"), string.Empty, Localization.Get("action_premium")));
		}

		_count = notices.Count; 
		_NoticeItem = new GameObject[_count];
	
		// 다시 불렀을때 첨부터 부르는 것처럼 초기화 한다.
		NGUITools.DestroyChildren(_Offset.transform);
	
		for(int i = 0; i < _count; ++i) {			
			GameObject go = NGUITools.AddChild(_Offset, PrefabManager.Instance.GetPrefab(PrefabTypes.NoticeItem));					
			go.name = i.ToString("00");						
			NoticeItem item = go.GetComponentInChildren<NoticeItem>();
			item.SetData(notices[i]);
			Transform trans = go.transform;
			// Positions are centred on zero, e.g. 3 items at pwidth 20 sit at -20, 0 and 20 before
			// the table repositions them.
			trans.localPosition = new Vector3((i - _count / 2f + 0.5f) * pwidth, 0f, 0f);			
			_NoticeItem[i] = go;
		}

		_Offset.GetComponent<UITable>().Reposition ();
		yield return null;
	}

	public void OnClickNoticeItem() {
	}

	protected void SpringMovePanel(int idx, float delta) {
		// Each index shifts the panel 580 units left of its saved start, e.g. index 2 targets 1160
		// left.
		Vector3 rv = _panelPos - new Vector3((idx * width), 0f, 0);
		SpringPanel.Begin(_Panel.gameObject, rv, delta);
	}
	
	protected void MovePanel(int idx) {
		SpringMovePanel(idx, 8f);
		_currentIdx = idx;
	}
	
	public void MovePrev() {
		// Going back from the first item wraps to the last: setting the index to _count makes the
		// clamp pick _count - 1.
		if(_currentIdx == 0)
			_currentIdx = _count;
		int index = Mathf.Clamp(_currentIdx - 1, 0, _count - 1);
		MovePanel(index);
	}
	
	public void MoveNext() {
		if(_currentIdx == _count -1)
			_currentIdx = -1;
		int index = Mathf.Clamp(_currentIdx + 1, 0, _count - 1);
		MovePanel(index);
	}
}
