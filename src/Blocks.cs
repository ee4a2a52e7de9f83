/*
 * In-memory list of blocks, each with the creating character's ID and the blocked name; BlockList
 * caches it in DataStructs under WHISPER_BLOCK.
 */
using System.Collections.Generic;
using BestHTTP;

public class Blocks
{
	private List<Block> _blocks;

	public Blocks()
	{
		_blocks = new List<Block>();
	}

	public void Add(Block block)
	{
		_blocks.Add(block);
	}


	public bool IsBlock(long fromcid, string name) {
		List<Block> find_row_over_cid = _blocks.FindAll(s => s.FromCID == fromcid);
		Block row_find = find_row_over_cid.Find(s => ( s.Name.CompareTo(name) == 0 ) );

		if ( row_find.FromCID == 0 )
			return false;
		return true;
	}

	public void Remove(long fromcid, string blockname ) {
		// Both the ID and the exact name must match; only the first match is removed, and a miss
		// does nothing.
		int idx = _blocks.FindIndex(s => s.FromCID == fromcid && ( s.Name.CompareTo(blockname) == 0 ) );

		if ( idx >= 0 )
			_blocks.RemoveAt(idx);
	}

	/// <summary>
	/// Returns null when nothing is stored under the tag or the stored value is null.
	/// </summary>
	public static Blocks Get()
	{
		if ( DataStructs.IsContainsKey(RequestTag.WHISPER_BLOCK) )
		{
			Blocks find_block = DataStructs.Get<Blocks>(RequestTag.WHISPER_BLOCK);
			if ( find_block != null ) {
				return find_block;
			}
		}
		return null;
	}
}
