using System.Collections.Generic;

/// <summary>
/// A map cell for the outline of the unavailable cells. Cells are numbered with x as the outer
/// loop, so cell (i, j) of the grid has index i * mapSize + j. A border cell is a busy cell with
/// a free side and all eight neighbours present.
/// </summary>
public class CellInfo
{
	public static Dictionary<int, CellInfo> CellsInfoDic = new Dictionary<int, CellInfo>();
	public static Dictionary<int, CellInfo> CellsInfoDicByMeshIndexes = new Dictionary<int, CellInfo>();

	static List<CellInfo> _borderCells = new List<CellInfo>();

	public int x;
	public int y;
	public int OrderIndex;
	public int MeshIndex;
	public int TriangleIndex;
	public bool IsBusy;
	public bool IsBorder;
	/// <summary>
	/// The free neighbour whose side MapBorder has already outlined in the current pass.
	/// </summary>
	public CellInfo FreeToBorder;

	public CellInfo LeftCell;
	public CellInfo RightCell;
	public CellInfo UpCell;
	public CellInfo DownCell;
	public CellInfo LeftUpCell;
	public CellInfo RightUpCell;
	public CellInfo LeftDownCell;
	public CellInfo RightDownCell;

	public CellInfo(int x, int y, int orderIndex)
	{
		this.x = x;
		this.y = y;
		OrderIndex = orderIndex;
	}

	public static void Clear()
	{
		CellsInfoDic.Clear();
		CellsInfoDicByMeshIndexes.Clear();
		_borderCells.Clear();
	}

	/// <summary>
	/// Links every cell to its neighbours; up is +y, right is +x. Neighbours off the grid stay null.
	/// </summary>
	public static void InitRoundCells(int mapSize, int mapOffset)
	{
		foreach (CellInfo ci in CellsInfoDic.Values)
		{
			int i = ci.x - mapOffset;
			int j = ci.y - mapOffset;
			ci.LeftCell = Get(i - 1, j, mapSize);
			ci.RightCell = Get(i + 1, j, mapSize);
			ci.UpCell = Get(i, j + 1, mapSize);
			ci.DownCell = Get(i, j - 1, mapSize);
			ci.LeftUpCell = Get(i - 1, j + 1, mapSize);
			ci.RightUpCell = Get(i + 1, j + 1, mapSize);
			ci.LeftDownCell = Get(i - 1, j - 1, mapSize);
			ci.RightDownCell = Get(i + 1, j - 1, mapSize);
		}
	}

	static CellInfo Get(int i, int j, int mapSize)
	{
		if (i < 0 || j < 0 || i >= mapSize || j >= mapSize)
		{
			return null;
		}
		CellInfo ci;
		CellsInfoDic.TryGetValue(i * mapSize + j, out ci);
		return ci;
	}

	public static void DetectBorderCells()
	{
		_borderCells.Clear();
		foreach (CellInfo ci in CellsInfoDic.Values)
		{
			ci.IsBorder = ci.IsBusy && ci.HasAllNeighbours()
				&& (!ci.UpCell.IsBusy || !ci.DownCell.IsBusy || !ci.LeftCell.IsBusy || !ci.RightCell.IsBusy);
			if (ci.IsBorder)
			{
				_borderCells.Add(ci);
			}
		}
	}

	bool HasAllNeighbours()
	{
		return LeftCell != null && RightCell != null && UpCell != null && DownCell != null
			&& LeftUpCell != null && RightUpCell != null && LeftDownCell != null && RightDownCell != null;
	}

	/// <summary>
	/// A new list each call, since MapBorder removes cells from it.
	/// </summary>
	public static List<CellInfo> GetBorderCells()
	{
		return new List<CellInfo>(_borderCells);
	}

	public static void ClearForBorder()
	{
		foreach (CellInfo ci in CellsInfoDic.Values)
		{
			ci.FreeToBorder = null;
		}
	}
}
