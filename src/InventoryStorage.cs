/*
 * Represents one storage button, holding the collection number that Inventory matches against
 * storage status and showing an open or closed bag icon.
 */
using UnityEngine;




public class InventoryStorage : MonoBehaviour {

    [SerializeField]
    private UISprite _spStorage = null;

    [SerializeField]
    private bool _IsOpen = false;

    [SerializeField]
    private int _Collection;
    
    public int Collection
    {
        get { return _Collection; }
    }

    public void SetIsOpen(bool isOpen)
    {
        if (isOpen)
        {
            _spStorage.spriteName = "00_mycharacter_ic_bag2";

        }
        else
        {
            _spStorage.spriteName = "00_mycharacter_ic_bag3";
        }
        _IsOpen = isOpen;

    }

    

}
