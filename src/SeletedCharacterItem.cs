/*
 * One character card in the selection pager. The page gives it a character, index, level bar and
 * target, and Start needs the character already set; Start fills the labels and hides everything,
 * SetOn fades the card in, shows its level bar and asks the target to hide the others, and SetOff
 * fades it out. OnSeletedChracter makes this card's character the selected one.
 */
using UnityEngine;
using System.Collections;

public class SeletedCharacterItem : MonoBehaviour, IPageChildren {
    GameObject _target;
	CharacterManager _CharacterMgr { get { return CharacterManager.Instance; } }
	private GameCharacter _Character {
		get; set;
	}

	[SerializeField]	private UISprite _spOveray;
	[SerializeField]	private UISprite _spIcon;
	[SerializeField]	private UISprite _spTextBG;
	[SerializeField]	private UIWidget _SeleteWidget;
	[SerializeField]	private UILabel _lbLevel;
	[SerializeField]	private UILabel _lbClassKr;
	[SerializeField]	private UILabel _lbNickName;
	[SerializeField]	private UILabel _lbClassEn;
	[SerializeField]	private UILabel _lbGuild;

	private LevelProgressBar _levelBar { get; set; }
	public void SetLevelBar(LevelProgressBar levelbar) {
		_levelBar = levelbar;
	}

    IEnumerator Start () {
		_lbLevel.text = string.Format("{0} {1}", "Lv.", _Character.LevelInt);
		// The level text and the name outline share the color parsed from the character's hex
		// level color string.
		_lbLevel.color = GetLevelToColor(_Character.LevelColorString);
		_lbLevel.alpha = 0;

		if( _Character.GuildInfo != null ) {
			_lbGuild.text = _Character.GuildInfo.Name;
			_lbGuild.alpha = 0;
		}

		_lbNickName.text = _Character.Name;
		_lbNickName.effectColor = GetLevelToColor(_Character.LevelColorString);
		_lbNickName.alpha = 0f;

		_lbClassKr.text = _Character.ClassName;
		_lbClassKr.alpha = 0f;
		
		_lbClassEn.text = _Character.ClassNameEN;
		_lbClassEn.alpha = 0f;

		_spOveray.alpha = 0f;
		_spIcon.color = Utils.GetVecterToColor(105, 105, 105);
		_spIcon.spriteName = GetClassSprite(_Character.Class);
		_spTextBG.alpha = 0f;
		_SeleteWidget.alpha = 0f;

		yield return null;
    }

	public int Index { get;  private set; }
	public void SetIndex(int index) {
		Index = index;
	}

	public void SetBoxColider(Vector3 size, Vector3 center) {
		BoxCollider col = gameObject.GetComponent<BoxCollider>();
		col.center = center;
		col.size = size;
	}
	
	public void SetCharacter(GameCharacter character) {
		_Character = character;
	}

	public void SetOn() {
		TweenAlpha.Begin(_spOveray.gameObject,0.2f, 1f);		
		TweenColor.Begin(_spIcon.gameObject, 0.3f,  Color.white);
		TweenAlpha.Begin(_spTextBG.gameObject, 0.2f, 1f);		
		TweenAlpha.Begin(_lbLevel.gameObject, 0.2f, 1f);		
		TweenAlpha.Begin(_lbGuild.gameObject, 0.2f, 1f);		
		TweenAlpha.Begin(_lbNickName.gameObject, 0.2f, 1f);		
		TweenAlpha.Begin(_lbClassKr.gameObject, 0.2f, 1f);		
		TweenAlpha.Begin(_lbClassEn.gameObject, 0.2f, 1f);
		// The selection widget fades in only on a card that isn't the current character, and the
		// level bar is told which case applies.
		bool isSelected = _Character.Equals( _CharacterMgr.SeletedCharacter );
		if( !isSelected )
			TweenAlpha.Begin(_SeleteWidget.gameObject, 0.3f, 1f);
		
		StartCoroutine(_levelBar.Show(_Character.LevelInt, isSelected, _lbLevel ) );
		// Sent by method name, so it reaches HideLevelBar on the page that set itself as target.
		_target.SendMessage("HideLevelBar");
	}
	
	public void SetOff() {
		TweenAlpha.Begin(_spOveray.gameObject,0.2f ,0f);
		// Unlike the fade-in, the text background and labels drop to zero at once.
		_spTextBG.alpha = 0f;
		TweenColor.Begin(_spIcon.gameObject, 0.3f, Utils.GetVecterToColor(105, 105, 105));
		TweenAlpha.Begin(_SeleteWidget.gameObject, 0.2f, 0f);		
		_lbLevel.alpha = 0f;
		_lbNickName.alpha = 0f;
		_lbClassKr.alpha = 0f;
		_lbClassEn.alpha = 0f;
	}
	
	public void SetColor() {
	}

	public void OnClick() {
	}

	public void SetVerticalScollView(UIScrollView view) {
		UIDragScrollView[] drag = GetComponents<UIDragScrollView>();
		// Expects a second UIDragScrollView on this object and points it at the vertical view; the
		// first is left as it is.
		drag[1].scrollView = view;
	}

	public void SetTarget(GameObject target) {
		_target = target;
	}

	public void OnSeletedChracter() {
        _CharacterMgr.SelectionCharacter(_Character);
		// After selecting, the selection widget fades out and the level bar shows its selected
		// state.
		TweenAlpha.Begin(_SeleteWidget.gameObject, 0.2f, 0f);
		
		StartCoroutine(_levelBar.Show(_Character.LevelInt, true, _lbLevel ) );
    }

	public void SetScale(Vector3 v) {
    }
	
	public GameCharacter GetCharacter() {
		return _Character;
	}

	private Color32 GetLevelToColor(string levelcolor) {
		return Utils.HexToColor(levelcolor);		
	}
	
	public string GetClassSprite(byte cls) {
		// Class bytes start at 0 and sprite numbers at 1, so class 0 maps to 01_main_character_1.
		int id = cls + 1;
		return string.Format("{0}{1}", "01_main_character_", id);
	}
}
