/*
 * One detail-option row of the advanced search: a popup of options for the category, with either a
 * text input or a group of six colour range inputs depending on the chosen option. SetItem must be
 * called first; it stores the options, index and scroll view and fills the popup. The selection
 * handlers switch which inputs are visible and lay out the parent table again once the drop-down
 * closes. The getters and CheckInputValid let AdvanceSearch read the row back when searching.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdvanceSearchItem :MonoBehaviour
{
    [SerializeField]
    private UILabel _lbSearchTitle;

    [SerializeField]
    private UIInput _iptWord;

    [SerializeField]
    private UIInput _iptColor1_1;
    [SerializeField]
    private UIInput _iptColor1_2;
    [SerializeField]
    private UIInput _iptColor2_1;
    [SerializeField]
    private UIInput _iptColor2_2;
    [SerializeField]
    private UIInput _iptColor3_1;
    [SerializeField]
    private UIInput _iptColor3_2;

    [SerializeField]
    private GameObject _ColorGroup;

    [SerializeField]
    private UIScrollablePopupList _plList;

    [SerializeField]
    private UISprite _spBack;

    [SerializeField]
    private UISprite _spColor;

    [SerializeField]
    private UITable _Offset;
    
    private Vector3 _cashedLocalPostion;

    private UIScrollView _ScrollView;
    public List<DetailOption> _CurrentOptions
    {
        get;
        private set;
    }

    public int Index
    {
        get;
        private set;
    }

    public void SetItem(List<DetailOption> option,int index,UIScrollView scrollView)
    {
        _CurrentOptions = option;
        Index = index;
        _ScrollView = scrollView;
        StartInit();
        
    }
    /// <summary>
    /// Flashes the background with a ping-pong alpha tween to 1 over 0.3 s. DelayEnable stops it
    /// after one second and sets the sprite back to alpha 0.
    /// </summary>
    public void ViewWarring()
    {
      TweenAlpha tween =  TweenAlpha.Begin(_spBack.gameObject, 0.3F, 1);
        tween.style = UITweener.Style.PingPong;
        StartCoroutine(DelayEnable(tween));
    }

    public IEnumerator DelayEnable(TweenAlpha t)
    {
        yield return new WaitForSeconds(1);
        t.enabled = false;
        t.GetComponent<UISprite>().alpha = 0;
    }

    /// <summary>
    /// Springs the shared scroll view to this row, using the same 280 offset as AddChild.
    /// </summary>
    public void OnClickList()
    {
        SpringPanel.Begin(_ScrollView.gameObject, new Vector3(0, -transform.localPosition.y + 280, 0), 8);
    }
    /// <summary>
    /// When shown, the colour group is placed 15 units below the option popup.
    /// </summary>
    private void SetColorsGroup(bool active)
    {
        if (active)
        {
            _ColorGroup.SetActive(true);
            _ColorGroup.transform.localPosition = new Vector3(_ColorGroup.transform.localPosition.x, _plList.transform.localPosition.y-15, 0);
        }
        else
        {
            
            _ColorGroup.SetActive(false);
        }
    }

    /// <summary>
    /// The empty choice hides both inputs and clears the text. A non-colour option shows the text
    /// input with a hint built from its operator title, and numeric options get a number pad and
    /// integer validation. A colour option shows the colour group instead. The table is laid out
    /// again once the drop-down is gone.
    /// </summary>
    public void OnSeleted(UIScrollablePopupList pl)
    {
        if (pl.value == Localization.Get("noting"))
        {
            SetColorsGroup(false);
            _iptWord.gameObject.SetActive(false);
            _iptWord.value = string.Empty;
        }
        else
        {
            var option = (DetailOption)pl.data;
            if (option.OperatorType != (int)OperatorTypes.COLOR)
            {
               SetColorsGroup(false);
               _iptWord.gameObject.SetActive(true);
                DetailOption selectedOption = (DetailOption) pl.data;
                _iptWord.defaultText = string.Format("{0}{1}", selectedOption.OperatorTypeTitle, Localization.Get("ask_ipnut"));
                if (selectedOption.IsNumber)
                {
                    _iptWord.keyboardType = UIInput.KeyboardType.NumberPad;
                    _iptWord.validation = UIInput.Validation.Integer;
                }
                else
                {
                    _iptWord.keyboardType = UIInput.KeyboardType.Default;
                    _iptWord.validation = UIInput.Validation.None;
                }
            }
            else
            {
                _iptWord.gameObject.SetActive(false);
                SetColorsGroup(true);
            }
        }
        StartCoroutine(DoRepositionTable());
    }

    /// <summary>
    /// Looks up the localized text for the chosen value. If it splits on '.' into three parts, each
    /// part goes into both the lower and upper input of its channel and tints the swatch; int.Parse
    /// throws if a part is not an integer. Any other shape sets the swatch to white.
    /// </summary>
    public void OnColorsSeleted(UIScrollablePopupList pl)
    {
        if (!string.IsNullOrEmpty(pl.value))
        {
            string[] colors = Localization.Get(pl.value).Split('.');
            if (colors.Length == 3)
            {
                _iptColor1_2.value = _iptColor1_1.value = colors[0];
                _iptColor2_2.value = _iptColor2_1.value = colors[1];
                _iptColor3_2.value = _iptColor3_1.value = colors[2];
                _spColor.color = Utils.GetVecterToColor(int.Parse(colors[0]), int.Parse(colors[1]), int.Parse(colors[2]));
            }
            else
            {
                _spColor.color = Utils.HexToColor("FFFFFF");
            }
        }
    }

    public bool IsNoting()
    {
        return _plList.value == Localization.Get("noting");
    }

    /// <summary>
    /// Polls once per frame until the child named "Drop-down List" no longer exists, then
    /// repositions the parent table.
    /// </summary>
    public IEnumerator DoRepositionTable()
    {
        while (true)
        {
            if (this.transform.FindChild("Drop-down List") == null)
            {
                break;
            }
            yield return null;
        }
        transform.parent.GetComponent<UITable>().Reposition();
    }

    public DetailOption GetDetailOption()
    {
        return (DetailOption)_plList.data;
    }
    /// <summary>
    /// Expects an option to be selected, since the empty choice is added to the popup without data.
    /// </summary>
    public bool IsActiveColors()
    {
        DetailOption result = (DetailOption)_plList.data;
        if(result.OperatorType == (int)OperatorTypes.COLOR)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each of the six inputs must be an integer of at most three characters in 0..255, and each
    /// lower input must not exceed its upper one: "10" and "200" pass, while "256", "-1" and "0010"
    /// fail, as does a lower bound of 200 with an upper of 100.
    /// </summary>
    public bool CheckInputValid()
    {
        if (DoCheckLenth(_iptColor1_1.value) && DoCheckLenth(_iptColor2_1.value) && DoCheckLenth(_iptColor3_1.value) &&
            DoCheckLenth(_iptColor1_2.value) && DoCheckLenth(_iptColor2_2.value) && DoCheckLenth(_iptColor3_2.value) &&
            DoCheckCompareSize(_iptColor1_1.value, _iptColor1_2.value) && DoCheckCompareSize(_iptColor2_1.value, _iptColor2_2.value) && DoCheckCompareSize(_iptColor3_1.value, _iptColor3_2.value))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds six options from the selected colour option: the R, G and B lower bounds at operator
    /// offsets 0, 2 and 4, and the upper bounds at 1, 3 and 5. Each carries its input text in the
    /// OperatorTypeTitle slot, which AdvanceSearch sends as Value.
    /// </summary>
    public List<DetailOption> GetColorsDetailoption()
    {
        List<DetailOption> options = new List<DetailOption>();
        DetailOption selectedOption = (DetailOption)_plList.data;
        options.Add(new DetailOption("Color1R", selectedOption.TypeTitle, selectedOption.OperatorType, _iptColor1_1.value, selectedOption.IsNumber));
        options.Add(new DetailOption("Color1G", selectedOption.TypeTitle, selectedOption.OperatorType + 2, _iptColor2_1.value, selectedOption.IsNumber));
        options.Add(new DetailOption("Color1B", selectedOption.TypeTitle, selectedOption.OperatorType + 4, _iptColor3_1.value, selectedOption.IsNumber));
        options.Add(new DetailOption("Color1R", selectedOption.TypeTitle, selectedOption.OperatorType+1, _iptColor1_2.value, selectedOption.IsNumber));
        options.Add(new DetailOption("Color1G", selectedOption.TypeTitle, selectedOption.OperatorType+3, _iptColor2_2.value, selectedOption.IsNumber));
        options.Add(new DetailOption("Color1B", selectedOption.TypeTitle, selectedOption.OperatorType+5, _iptColor3_2.value, selectedOption.IsNumber));
        return options;
    }

    private bool DoCheckCompareSize(string str1,string str2)
    {
        int color1 = 0, color2 = 0;
        if (int.TryParse(str1, out color1) && int.TryParse(str2, out color2))
        {
            if (color1 <= color2)
            {
                return true;
            }
        }
        return false;
    }

    private bool DoCheckLenth(string str)
    {
        int convert = 0;
        if(int.TryParse(str,out convert))
        {
            if(str.Length<=3 && convert>=0 && convert <= 255)
            {
               return true;
            }
        }
        return false;
    }
    public string GetInputText()
    {
        return _iptWord.value;
    }

    /// <summary>
    /// With options present, the popup gets the empty choice first, then one entry per option with
    /// the option as data, and the title shows the row index; with none, the row stays blank.
    /// </summary>
    private void StartInit()
    {
        if (_CurrentOptions != null && _CurrentOptions.Count > 0)
        {
            _plList.AddItem(Localization.Get("noting"));
            foreach (DetailOption o in _CurrentOptions)
            {
                _plList.AddItem(o.TypeTitle, o);
            }
            _lbSearchTitle.text = string.Format("{0} {1}", Localization.Get("search_criteria"), Index);
        }
    }
}
