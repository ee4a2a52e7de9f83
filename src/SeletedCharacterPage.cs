/*
 * Builds the character selection pager on LobbyManager. OnStart replaces its children with a fresh
 * panel, builds the pager, waits a frame and then builds the menu; InitPager makes one card and
 * one level bar per character and picks the starting page.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SeletedCharacterPage : LobbyManager {

	[SerializeField]	LevelProgressBar _levelProgress;

	[SerializeField]	UIScrollView	_verticalScrlloview;

	LevelProgressBar[] _levelBars;

	[SerializeField]	GameObject	_PanelPrefab;

	CharacterManager _CharMgr { get { return CharacterManager.Instance; } }

    public override IEnumerator OnStart () {
		NGUITools.DestroyChildren(transform);
		GameObject go = NGUITools.AddChild(gameObject, _PanelPrefab);
		panelMenu = go.transform;
		pager = go.transform.GetChild(0).gameObject;
		InitPager();
		yield return null;
		InitMenu();
    }

	
	public override void InitPager () {		
		UIScrollView scrollview = panelMenu.GetComponent<UIScrollView>();		
		scrollview.onMomentumMove += OnMomentumMove;
		scrollview.onStoppedMoving += OnStoppedMoving;
		panelPos = panelMenu.localPosition;		
		List<GameCharacter> chars = _CharMgr.Characters;
		pageTotal = chars.Count;
		GameCharacter selectedChar = _CharMgr.SeletedCharacter;
		if(selectedChar == null ) {
			// Without a selected character, the one whose CID matches the CID saved in prefs is
			// used.
			selectedChar = chars.Find(s=>s.CIDSTR.CompareTo(PrefsUserData.GetSelectedCharacterCID()) == 0);
		}
		
		if( selectedChar == null ) {
			// With no match the start falls near the middle, e.g. 5 characters give index 1 since
			// pageTotal / 2 is integer division.
			defaultIndex = Mathf.RoundToInt(pageTotal / 2) - 1;
		} else {
			defaultIndex = chars.IndexOf(selectedChar);
		}		
		
		pageButtons = new IPageChildren[pageTotal];
		_levelBars = new LevelProgressBar[pageTotal];
		for (int i = 0; i < pageTotal; i++) {						
			GameObject levelBar = NGUITools.AddChild(gameObject, PrefabManager.Instance.GetPrefab(PrefabTypes.LevelBar));
			_levelBars[i] = levelBar.GetComponent<LevelProgressBar>();
			
			GameObject go = NGUITools.AddChild(pager, buttonPrefab);					
			go.name = i.ToString("00");						
			Transform trans = go.transform;
			// Cards are centred on zero, e.g. 4 cards sit at -1.5, -0.5, 0.5 and 1.5 times
			// pbWidth.
			trans.localPosition = new Vector3((i - pageTotal / 2f + 0.5f) * pbWidth, 0f, 0f);
			
			IPageChildren child = go.GetComponent<IPageChildren>();
			child.SetIndex(i);
			child.SetLevelBar(_levelBars[i]);
			child.SetTarget(this.gameObject);
			child.SetCharacter(chars[i]);
			
			pageButtons[i] = child;
		}

		// The end cards get a 900 by 420 collider shifted 230 outward, reaching past the row's
		// ends.
		if (pageTotal > 1) {
			pageButtons[0].SetBoxColider(new Vector3(900, 420, 0), new Vector3(-230, 0, 0));
			pageButtons[pageButtons.Length - 1].SetBoxColider(new Vector3(900, 420, 0), new Vector3(230, 0, 0));
		}
	}
	
	public void HideLevelBar() {
		for( int i = 0, max = _levelBars.Length; i < max; ++i) {
			// Hides every bar except the one at the current index.
			if( index != i)
				_levelBars[i].Hide();
		}
	}
	
	protected override void OnMomentumMove() {
		base.OnMomentumMove();
    }
	
	protected override void OnStoppedMoving() {
		base.OnStoppedMoving();
		
	}
}
