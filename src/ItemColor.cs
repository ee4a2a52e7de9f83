/*
 * Shows one color swatch: a localized numbered title, the sprite tinted from a hex string, and the
 * RGB text exactly as given.
 */
using UnityEngine;

public class ItemColor : MonoBehaviour
{
    [SerializeField] private
    UILabel _lbTitle;
    [SerializeField] private
    UILabel _lbRGB;
    [SerializeField] private
    UISprite _spColor;

    public void SetColor(int idx, string hex, string rgb)
    {
        _lbTitle.text = string.Format(Localization.Get("color_title"), idx);
        _spColor.color = Utils.HexToColor(hex);
        _lbRGB.text = rgb;
    }
}
