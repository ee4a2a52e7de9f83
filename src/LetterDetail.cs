/*
 * LetterDetail holds a letter's body text, the charged and attached gold amounts, and its list of
 * attached items. Each item keeps its count and an Itemcontainer built from its name, icon file
 * and contents key.
 */
using UnityEngine;
using System.Collections.Generic;

public class LetterDetail
{
	public class LetterItem
	{
		public int ItemCount { get; private set; }
		public Itemcontainer ItemContainer { get; private set; }

		public LetterItem( string name , int count  ,string iconFileName , string contentsKey  ) 
		{
			this.ItemCount = count;
			this.ItemContainer = new Itemcontainer( contentsKey , name , iconFileName );
		}
	}

	public string Content { get ;  private set ; }
	public long ChargedGold { get ;  private set ; }
	public long AttachGold { get ;  private set ; }

	public List<LetterItem> Items;

	/// <summary>
	/// Both gold amounts arrive as strings. long.Parse throws if either one is not an integer, so
	/// no detail object is built in that case.
	/// </summary>
	public LetterDetail( string content , string chargedGold , string attachedGold )
	{
		Content = content;
		ChargedGold = long.Parse( chargedGold );
		AttachGold = long.Parse( attachedGold );
		Items = new List<LetterItem>();
	}

	public void AddItems( string name ,  int count , string iconFileName,  string contentsKey = null )
	{
		LetterItem item = new LetterItem( name , count , iconFileName , contentsKey );

		Items.Add( item );
	}
}
