/*
 * Masks the first configured forbidden word found in a message and detects sentences containing
 * many digits. Words come from a text asset, one per line, or from addForbidden. They are kept in
 * a ForbiddenNode list that hasForbidden searches in insertion order.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;

using UnityEngine;


public class ForbiddenWordFilter : MonoBehaviour {

	public class ForbiddenNode
	{
		List<string> _forbiddens;

		public ForbiddenNode(){
			_forbiddens = new List<string>();
		}

		public void Add( string forbidden )
		{
			_forbiddens.Add(forbidden);
		}

		/// <summary>
		/// Uses case-sensitive ordinal Contains; only the first listed word found is masked, at
		/// every occurrence, one asterisk per character, e.g. ab turns xabyab into x**y**. Without
		/// a match filterMessage stays empty, not the original message.
		/// </summary>
		public bool IsForbidden( string message, out string filterMessage )
		{
			bool isAny = false;
			filterMessage = string.Empty;

			foreach( var forbidden in _forbiddens ){
				isAny = message.Contains(forbidden);
				if( isAny ) {

					StringBuilder mask = new StringBuilder();
					for( int i = 0, length = forbidden.Length; i < length; ++i ) {
						mask.Append("*");
					}

					filterMessage = message.Replace( forbidden, mask.ToString() );
					break;
				}
			}

			return isAny;
		}
	}
	private ForbiddenNode _forbiddenNode;

	// Constructor
	public ForbiddenWordFilter()
	{
		_forbiddenNode = new ForbiddenNode();
	}

	/// <summary>
	/// Each non-empty line becomes one word exactly as read, with no trimming. A read error stops loading
	/// silently and keeps the words already added.
	/// </summary>
	public void loadStream( TextAsset textAsset )
	{
		StringReader reader = new StringReader(textAsset.text);
		string word = string.Empty;
		try {
			while( (word = reader.ReadLine()) != null )
			{
				addForbidden(word);
			}
		} catch (Exception ){
		}
	}

	public void addForbidden( string word )
	{
		// An empty word would match every message.
		if( !string.IsNullOrEmpty(word) )
			_forbiddenNode.Add( word );
	}

	/// <summary>
	/// Counts digits anywhere, not only consecutive ones: 12-34-56 has six and returns true.
	/// </summary>
	public bool hasSecurityNumber(string sentence)
	{
		int count = 0;
		
		for(int i = 0; i < sentence.Length; i++)
		{
			if(char.IsDigit(sentence[i]))
			{
				if(++count >= 6)
					return true;
			}
		}
		return false;
	}

	public bool hasForbidden( string sentence, out string filterMessage )
	{
		return _forbiddenNode.IsForbidden( sentence, out filterMessage );
	}
}
