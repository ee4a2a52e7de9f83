/*
 * LevelProgressBar fades in a level slider. When shown as selected, it animates the slider from
 * zero to the level's share of TradeItemMaxLevel once the fade ends. While it fills, a shared
 * label counts up and then settles on the exact level.
 */
using UnityEngine;
using System.Collections;

public class LevelProgressBar : MonoBehaviour {

	[SerializeField]
	private UISlider _sliderLevel;
	
	int _level ;
	
	bool _seleted;
	
	UILabel _lbLevel;
	
	private EventDelegate _del;
	
	
	#region 캐릭터 매니져
	private CharacterManager _CharcterMgr
	{
		get
		{
			return CharacterManager.Instance;
		}
	}
	#endregion
	
	
	
	private void Awake()
	{
		_del = new EventDelegate( this , "ShowAlphaFinished" );
	}
	
	/// <summary>
	/// Both branches start the same fade. Only a selected bar keeps the finish callback that starts
	/// the fill, so an unselected bar stays at zero.
	/// </summary>
	public IEnumerator Show( int level , bool seleted , UILabel lblv )
	{
		_lbLevel = lblv;
		_level = level; 
		
		gameObject.SetActive( true );
		
		_sliderLevel.value = 0.0f;
		
		if( seleted )
		{
			TweenAlpha alpha = TweenAlpha.Begin( gameObject , 0.3f , 1f );
			
			alpha.SetOnFinished( _del );
		}
		else
		{
			TweenAlpha alpha = TweenAlpha.Begin( gameObject , 0.3f , 1f );
			
			alpha.RemoveOnFinished( _del );
		}
		
		yield return null;
	}
	
	void ShowAlphaFinished()
	{
		StartCoroutine( StartAnimationLevelSlider() );
	}
	
	public void Hide()
	{
		this.gameObject.GetComponent<UIPanel>().alpha = 0f;
		this.gameObject.SetActive( false );
	}
	
	
	IEnumerator StartAnimationLevelSlider()
	{
		// Computes the fill target as the level's fraction of the maximum, with a step of 6% of
		// that target. If the level is half the maximum, the target is 0.5 and the step is 0.03,
		// so the fill takes about 17 fixed-update steps.
		float nMax = ( (float)_level / Context.Instance.TradeItemMaxLevel * 100.0f ) / 100.0f;
		float nUpvalue = nMax * 0.06f;
		
		while( true )
		{
			if( _sliderLevel.value >= nMax )
			{
				break;
			}
			
			_sliderLevel.value += nUpvalue;
			
			yield return new WaitForFixedUpdate();
			
			// During the fill, the label shows 90% of the slider percentage, so it reads 45 at a
			// 0.5 fill. Values below 1 leave the label unchanged.
			int value = (int)(_sliderLevel.value * 100f * 0.9 );
			
			if( value >= 1 )
			{
				_lbLevel.text = string.Format ("{0}{1}" , "Lv." , value );				
			}
		}
		
		// The exact level replaces the approximate count after the loop.
		_lbLevel.text = string.Format ("{0}{1}" , "Lv." , _level );
		
		StopCoroutine( StartAnimationLevelSlider() );
	}
	
	private string GetLevelToSpriteName( int level )
	{
		int nLevelKey = Utils.GetLevelToKey( level );
		
		return string.Format("{0}{1}" , "01_main_lv_bar_" , nLevelKey.ToString( "##" ) );
	}
}
