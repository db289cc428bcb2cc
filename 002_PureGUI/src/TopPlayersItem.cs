/*
 * Plain data row for a ranked player list, exposed to scroll lists through IScrollItemData; the
 * constructor marks numeric fields as unset and ToString gives a one-line debug dump.
 */
using System;
using static SyncData;

public class TopPlayersItem : IScrollItemData
{
	public int Rank;
	public int Level;
	public int Fame;
	public int OldFame;
	public string PlayerName;
	// The player's unique identifier, when the source of the row gives one.
	public string Uid;
	public string CorpName;
	public SyncData.Badge Badge;
	public int OldPosition;
	public int SquadId;
	public int PositionChange;
	public int Index;
	public int SquadLevel;
	public bool IsSeparator;
	public int widget_using_type;
	public int widget_visual_type;

	/// <summary>
	/// Rank, Level, Fame, Index and OldPosition start at -1 to mark them as not yet filled, while
	/// OldFame, SquadId and the widget types stay at 0.
	/// </summary>
	public TopPlayersItem()
	{
		Index       = -1;
		Rank        = -1;
		Level       = -1;
		Fame        = -1;
		OldPosition = -1;
		PlayerName  = string.Empty;
		CorpName    = string.Empty;
		PositionChange = 0;
		IsSeparator = false;
		SquadLevel = 0;
	}

	/// <summary>
	/// IsSeparator is printed under the label IsFake.
	/// </summary>
	public override string ToString()
	{		
		return string.Format("[TopPlayersItem Rank={0}, Level={1}, Fame={2}, Index={3}, IsFake={4}, SquadLevel={5}]", Rank, Level, Fame, Index, IsSeparator, SquadLevel);
	}

	public string Name { get { return null; }}
}
