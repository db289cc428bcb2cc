/*
 * Runs grid searches over a flat node array that is reused from one search to the next. SetupMap
 * marks objects as occupied, weighted nodes. Start floods outward from many start points ordered
 * by cost, while StartSimple seeds at the end point and searches toward the start with a distance
 * heuristic, stopping when the start leaves the queue. Both expand nodes through FindNext, which
 * records each node's parent, and GetPathFromPosition follows those parents back to a seed.
 * NextGeneration goes between searches: it shifts the open and closed markers so nodes from
 * earlier searches count as untouched without clearing the array.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System;


//Desert Hero - grid precalculated
public class PathFinderFixed
{
	public const int SQUARE_ROOT = 56;//40 * 1.4 = 56
	public const int DIAGONAL_DIRECTION_ID = 3;
	public const int BIG_WEIGHT = 100000;
	public const int BIGGER_WEIGHT = 10000000;
	/// <summary>
	/// Indexed as (y &lt;&lt; _gridYLog2) + x, so rows are spaced by a power of two.
	/// </summary>
	private PathFinderNode[] _calcGrid; // Calculated grid

	PriorityQueueB<int> _open;

	int _newLocation;
	ushort _locationX;
	ushort _locationY;
	ushort _newLocationX;
	ushort _newLocationY;
	int _closedNodes = 0;
	int _searchLimit = 50000;
	
	ushort _gridX; // Grid size for X axis
	ushort _gridY; // Grid size for Y axis
	/// <summary>
	/// Used as a bit mask to recover x from a location, which works only when the grid width is a
	/// power of two.
	/// </summary>
	ushort _gridXMinus1; // Grid size for X axis
	ushort _gridYLog2;
	/// <summary>
	/// Any node whose Status is below the current opened value belongs to an earlier generation and
	/// is treated as unvisited.
	/// </summary>
	private int _openedNodeValue = 1;
	private int _closedNodeValue = 2;
	bool _isFlying;
	int _newG;
	int _newH;

	MapObjectType[,] OriginalMap;
	MapObject[,] OriginalMapObjectsByPosition;

	bool _completed;
	int _maxWaveRadius = int.MaxValue;
	bool _useDoubleRadius;

	public int _lowBorder;
	public int _highBorder;
	bool _isBuilder;
	private bool inited = true;

	/// <summary>
	/// Cache of floor(100 * sqrt(dx*dx + dy*dy)) for small offsets, with 0 meaning not yet
	/// computed.
	/// </summary>
	private static int[,] SquareRootsTable = new int[10, 10];

	int _wallsWeight = 0;

	/// <summary>
	/// The first four entries are orthogonal steps and the last four diagonal, which is why indices
	/// above DIAGONAL_DIRECTION_ID are costed as diagonals.
	/// </summary>
	public static sbyte[,] Directions = new sbyte[,] { { 0, -1}, { 1, 0}, { 0, 1 }, { -1, 0 }, { 1, -1}, { 1, 1}, { -1, 1}, { -1, -1} };// directions for look around/ 0 up; 1 - right; 2 - down; 3 - left ;

	public PathFinderFixed (PathFinderNode[] calcGrid, int maxWaveRaidus, int gridX, int gridY, MapObjectType[,] originalMap, MapObject[,] originalMapObjectsByPosition,
		int lowBorder, int highBorder, bool isFlying){

		if (calcGrid == null) {
			throw new Exception ("calcGrid == null");
		}
		_isBuilder = MonoSingleton<App>.get.BuilderOrVisit();
		_lowBorder = lowBorder;
		_highBorder = highBorder;
		_isFlying = isFlying;
		OriginalMap = originalMap;
		OriginalMapObjectsByPosition = originalMapObjectsByPosition;
		_gridX = (ushort)gridX;
		_gridXMinus1 = (ushort)(_gridX - 1);
		_gridY = (ushort)gridY;
		// Rounded log2 of gridY, e.g. 64 gives 6, used as the row shift.
		_gridYLog2 = (ushort)(Mathf.Log (_gridY, 2) + 0.5f);
		_calcGrid = calcGrid;
		_maxWaveRadius = maxWaveRaidus;
		_completed = false;

		_open = new PriorityQueueB<int> (new NodeMatrixComparer (_calcGrid));
	}

	/// <summary>
	/// Compares node indices by the F of the nodes they point to in the shared array, so the queue
	/// orders by current costs.
	/// </summary>
	internal class NodeMatrixComparer : IComparer<int>{
		PathFinderNode[] mMatrix;		
		public NodeMatrixComparer (PathFinderNode[] matrix){
			mMatrix = matrix;
		}

		public int Compare(int a, int b){			
			if(mMatrix[a].F > mMatrix[b].F){		
				return 1;
			}
			else if (mMatrix[a].F < mMatrix[b].F){
				return -1;
			}
			return 0;
		}
	}

	public int OpenedNodeValue
	{
		get{ return _openedNodeValue;}
	}

	public int ClosedNodeValue
	{
		get{ return _closedNodeValue;}
	}

	/// <summary>
	/// Setups the pathfinder map.
	/// </summary>
	/// <param name="mapObjectsCoords">Map objects coordinates.</param>
	/// <param name="weightMultiplier">Weight multiplier.</param>
	/// <param name="wallsAreWalkable">If set to <c>true</c> walls are walkable.</param>
	public void SetupMap(List<CoordWeightMapObj> mapObjectsCoords, double weightMultiplier, bool wallsAreWalkable, int wallsWeight){

		// A multiplier of zero makes structures cost nothing and lets walls be crossed.
		bool skipStructures = Math.Abs(weightMultiplier) <= double.Epsilon || weightMultiplier == 0;
		bool pathThroughWalls = wallsAreWalkable || skipStructures;
		this._wallsWeight = wallsWeight;
		for(int i = 0; i < mapObjectsCoords.Count; i++){
			CoordWeightMapObj mapObj = mapObjectsCoords[i];
			int location = Location(mapObj.Coord);
			bool isWall = mapObj.Object.GetObjectType() == MapObjectType.Wall;
			// Destroyed objects and crossable walls become unoccupied. Others default to
			// BIG_WEIGHT, which builder mode keeps for non-wall structures; otherwise the weight
			// is HP times the multiplier capped at 300, e.g. HP 400 at 0.5 gives 200 and HP 1000
			// gives 300.
			if(!mapObj.Object.IsDestroyed && (!isWall || !pathThroughWalls)) {
				int weight = BIG_WEIGHT;
				if (skipStructures) {
					weight = 0;
					}else if(!_isBuilder || isWall) {
						weight = (int)Math.Min(mapObj.Object.HP * weightMultiplier, 300) ;
					}
				_calcGrid[location].OccupiedWeight = weight;
				// A huge G with an open status lets any real route improve this node, and a parent
				// pointing at itself ends path walks here.
				_calcGrid[location].G = BIGGER_WEIGHT;
				_calcGrid[location].Status = OpenedNodeValue;
				_calcGrid[location].PX = (ushort)mapObj.Coord.x;
				_calcGrid[location].PY = (ushort)mapObj.Coord.y;
				_calcGrid[location].ObjId = mapObj.Object.ObjectId;
				_calcGrid[location].Radius = 0;
				_calcGrid[location].Occupied = true;
				_calcGrid[location].StartPoint = false;
			}
			else{
				_calcGrid[location].Occupied = false;	
			}
		}
	}

	/// <summary>
	/// ObjId is set only by SetupMap and BeginWave, so this reports the object or seed recorded at
	/// that exact cell.
	/// </summary>
	public int GetTargetForPosition(Int2 position){		
		int location = (position.y << _gridYLog2) + position.x;
		return _calcGrid[location].ObjId;
	}


	/// <summary>
	/// Returns true when the position was not reached in this generation, leaving the list
	/// untouched. Otherwise the list holds each parent step up to the seed, whose parent is itself;
	/// the position itself is added only when it is its own parent.
	/// </summary>
	public bool GetPathFromPosition(int posX, int posY, List<Int2> path){

		PathFinderNode node = GetNode(posX, posY);
		if(!CheckNodeStatus(node))
			return true;

		path.Clear();
		if (node.PX == posX && node.PY == posY) {
			Int2 point = new Int2 (posX, posY, true);
			path.Add( point );
		} 
		else {
			while (node.PX != posX || node.PY != posY) {
				posX = node.PX;
				posY = node.PY;
				path.Add (new Int2 (posX, posY, true));

				node = _calcGrid [Location (posX, posY)];
			}
		}

		return false;
	}

	public PathFinderNode GetNode(int posX, int posY){

		int location = Location(posX, posY);
		
		return _calcGrid[location];
	}

	public void RenderPathfinderMap()
	{
		var sb = new System.Text.StringBuilder ();
		for (int y = 0; y < _gridX; ++y) {
			sb.Append (Environment.NewLine);
			for (int x = 0; x < _gridY; ++x) {
				int location = (x << _gridYLog2) + y;
				if (CheckLocationStatus (location)) {
					sb.Append (_calcGrid [location].G);
				}
				else {
					sb.Append ("*");
				}
				sb.Append ("\t");
			}
		}
		zalleZo.Debug (this, sb.ToString ());
	}


	//Desert Hero - custom ApproxDistance
	//Optimised Euclidean distance
	public static int ApproxDistance(int dx, int dy)
	{
		// The result is in hundredths of a cell, e.g. (3, 4) gives 500, while step costs are 40 or
		// 56 per cell.
		if (dx == 0 && dy == 0)
			return 0;
		if (dx < 0)
			dx = -dx;
		if (dy < 0)
			dy = -dy;
		
		if (dx < 10 && dy < 10) {
			// Swapping keeps dx <= dy so each pair is cached once.
			if (dx > dy) {
				int tempD = dx;
				dx = dy;
				dy = tempD;
			}
			int rootFromTable = SquareRootsTable [dx, dy];
			//for first calcultion only
			if (rootFromTable == 0) {
				rootFromTable = Mathf.FloorToInt (Mathf.Sqrt (dx * dx + dy * dy) * 100);
				SquareRootsTable [dx, dy] = rootFromTable;
			}
			return rootFromTable;
		}
		
		int min, max;
		if (dx < dy){
			min = dx;
			max = dy;
		} else{
			min = dy;
			max = dx;
		}
		
		// Integer form of (max*246 + min*102) >> 8, truncated to whole cells and scaled by 100;
		// for (10, 0) it gives 2460 >> 8 = 9, so 900.
		return  ((( max << 8) + ( max << 3) - ( max << 4) - ( max << 1) +
		          ( min << 7) - ( min << 5) + ( min << 3) - ( min << 1)) >> 8) * 100;
	}

	public int Location (int x, int y) {
		return (y << _gridYLog2) + x;
	}

	int Location (Int2 point) {
		return (point.y << _gridYLog2) + point.x;
	}

	//(目的地坐标，路径节点)
	bool FindNext (int location, Int2 end) {
		int radius = _maxWaveRadius;
		if (_useDoubleRadius) {
			radius *= 2;
		}

		// Nodes already closed, or opened farther out than the allowed radius, are not expanded;
		// the radius doubles for one search after UseDoubleWaveRadius.
		if (_calcGrid [location].Status == ClosedNodeValue || (_calcGrid[location].Status == OpenedNodeValue && _calcGrid[location].Radius > radius))
			return false;

		_locationX = (ushort)(location & _gridXMinus1);
		_locationY = (ushort)(location >> _gridYLog2);

		//If original map = 0 (map has a destroyed wall or dead mechant
		//then return
		if ((int)OriginalMap [_locationX, _locationY] == 0) {
			return false;
		}

		// Once the closed count passes the limit, the loop in Start or StartSimple ends.
		if (_closedNodes > _searchLimit) {
			_completed = true;
			return false;
		}

		for (int direction = 0; direction < 8; direction++) {
			_newLocationX = (ushort)(_locationX + Directions [direction, 0]);
			_newLocationY = (ushort)(_locationY + Directions [direction, 1]);

			if (_newLocationX < _lowBorder
			    || _newLocationX >= _highBorder
			    || _newLocationY < _lowBorder
			    || _newLocationY >= _highBorder) {
				continue;
			}

			//满足下面三种情况的其中之一
			//可以穿墙
			//目的地为空
			//当其不为墙或者为墙
			bool isWall = OriginalMap [_newLocationX, _newLocationY] == MapObjectType.Wall;
			bool walkable;
			// && binds tighter than ||, so the walkability test is skipped only for neighbours
			// sharing a row or column with an initialised end point. Non-flying units may step
			// onto walkable types, walls, or cells with no object.
			if(!end.Inited || end.x - _newLocationX != 0  && end.y - _newLocationY != 0) {
				if (!_isFlying) {
					walkable = UnitPath.WalkableType(OriginalMap[_newLocationX, _newLocationY])
						|| isWall
						|| OriginalMapObjectsByPosition[_newLocationX, _newLocationY] == null ;
				
					if (!walkable){
						continue;
					}
				}
			}
			
			_newLocation = (_newLocationY << _gridYLog2) + _newLocationX;

			//如果X轴和Y轴有一个比允许的偏移还大
			if (_newLocationX >= _gridX || _newLocationY >= _gridY) {
				continue;
			}
			
			bool isLocationHasGoodStatus = CheckLocationStatus (_newLocation);
			
			// Occupied weight counts only for nodes set up in this generation; occupied flags left
			// from earlier setups add nothing.
			int occWeight = (_calcGrid[_newLocation].Occupied && isLocationHasGoodStatus) ? _calcGrid[_newLocation].OccupiedWeight : 0;
			if (isWall && _wallsWeight > 0)
				occWeight += _wallsWeight;

			//+40同层相邻点距离40 不同层的对角线56 对角线1.4 【1.4*10=14】
			//检查是否为对角线点
			if (direction > DIAGONAL_DIRECTION_ID) {
				//检查是否有物体 和是否可飞
				if(!_isFlying && OriginalMapObjectsByPosition [_newLocationX, _newLocationY] != null) {
					occWeight += SQUARE_ROOT;
				}
				//当前节点长度值Location+终点障碍权重值(没有障碍=0)+到下个节点的长度(这里面就是对角线了)
				_newG = _calcGrid [location].G + occWeight + SQUARE_ROOT;
			} else {
				_newG = _calcGrid [location].G + occWeight + 40;
			}


			if (_newG < 0) {
				throw new Exception ();
			}
			
			// No cheaper route here. In a search with no end point, an unoccupied red node may
			// still reopen an orange neighbour once per generation, with ColorStatus as the
			// marker, without changing that neighbour's cost or parent.
			if (isLocationHasGoodStatus && calcGrid [_newLocation].G <= _newG) {
				if(!end.Inited) {
					if (!_calcGrid [location].Occupied
					    && _calcGrid [_newLocation].ColorStatus < OpenedNodeValue
					    && _calcGrid [location].Color == NodeColor.Red
					    && _calcGrid [_newLocation].Color == NodeColor.Orange) {
						_calcGrid [_newLocation].ColorStatus = OpenedNodeValue;
						_calcGrid [_newLocation].Status = OpenedNodeValue;
						_calcGrid [_newLocation].Radius = direction <= DIAGONAL_DIRECTION_ID ? _calcGrid [location].Radius + 40 : _calcGrid [location].Radius + SQUARE_ROOT;
						_open.Push (_newLocation);
					}
				}
			} else {
				_calcGrid [_newLocation].ColorStatus = _calcGrid [location].ColorStatus;
				_calcGrid [_newLocation].Color = _calcGrid [location].Color;

				_calcGrid [_newLocation].PX = _locationX;
				_calcGrid [_newLocation].PY = _locationY;
				_calcGrid [_newLocation].G = _newG;

				// With no end point H is 0, so F equals G and nodes are expanded by cost alone.
				int dx =  !end.Inited ? 0 : _newLocationX - end.x;
				int dy = !end.Inited ? 0 : _newLocationY - end.y;
				_newH = ApproxDistance (dx, dy);
				_calcGrid [_newLocation].F = _newH + _newG;

				_calcGrid [_newLocation].Status = OpenedNodeValue;
				_calcGrid [_newLocation].Radius = direction <= DIAGONAL_DIRECTION_ID ? _calcGrid [location].Radius + 40 : _calcGrid [location].Radius + SQUARE_ROOT;
				_open.Push (_newLocation);
			}
		}

		_closedNodes++;
		_calcGrid [location].Status = ClosedNodeValue;
		return true;
	}


	/// <summary>
	/// Raising both markers by 2 keeps opened below closed and puts every earlier status under the
	/// new opened value; after one call opened is 3 and closed 4, so statuses 1 and 2 read as
	/// unvisited.
	/// </summary>
	public void NextGeneration() {
		_closedNodes = 0;
		_openedNodeValue += 2;
		_closedNodeValue += 2;
		
		_open.Clear();
		
		_completed = false;
	}

	/// <summary>
	/// With check set, an occupied node already in this generation is not reseeded. The parent
	/// pointing at itself marks the seed for path walks.
	/// </summary>
	void BeginWave(CoordWeightMapObj point, bool check)
	{
		int location = Location (point.Coord);

		bool locationOccupied = _calcGrid[location].Occupied;
		if (check && locationOccupied && CheckLocationStatus(location))
			return;

		_calcGrid [location].StartPoint = true;

		_calcGrid [location].PX = (ushort)point.Coord.x;
		_calcGrid [location].PY = (ushort)point.Coord.y;
		_calcGrid [location].G = point.Weight;
		_calcGrid [location].F = point.Weight;
		_calcGrid [location].Status = OpenedNodeValue;
		_calcGrid [location].ObjId = point.Object != null ? point.Object.ObjectId : 0;
		_calcGrid [location].Radius = 0;
		_open.Push (location);
	}

	/// <summary>
	/// Seeds every start point, then expands until the queue empties or the search limit is hit.
	/// </summary>
	public void Start(List<CoordWeightMapObj> startPoints, bool check)
	{
		Int2 endPoint = new Int2 ();

		for (int i = 0; i < startPoints.Count; ++i) {
			BeginWave (startPoints [i], check);
		}

		
		while(!_completed) {
			if(_open.Count == 0) {
				_completed = true;
			}
			else {
				FindNext (_open.Pop (), endPoint);
			}
		}

		// The doubled radius lasts for one search only.
		_useDoubleRadius = false;
	}

	public void UseDoubleWaveRadius() {
		_useDoubleRadius = true;
	}

	/// <summary>
	/// The search runs from end back to start, so the parents at start lead toward end and
	/// GetPathFromPosition on start can walk them.
	/// </summary>
	public void StartSimple(Int2 start, Int2 end, MapObject endObj = null) {

		int startLocation = Location (start);

		//End coords to begin alg
		BeginWave (new CoordWeightMapObj () { Coord = end, Weight = 0, Object = endObj }, false);

		int count = 0;
		while(!_completed) {
			if(_open.Count == 0) {
				_completed = true;
			}
			else {
				int location = _open.Pop ();
				if (!inited && !_isBuilder) {
					UnitPath.CreateCubeVisualDebug ((ushort)(location & _gridXMinus1), (ushort)(location >> _gridYLog2),
						string.Format ("{0} / {1}", _calcGrid [location].F, calcGrid [location].G), MapView.MapOffset);
				}
				// Popping start means its parent chain to end is final.
				if (location != startLocation) {
					count++;
					FindNext (location, start);
				} else {
					_completed = true;
				}	
			}
		}

		if(!inited && !_isBuilder) {
			ObjectsPool.instance.request_obj_instance ("7777777", "1", new Vector3 (start.x + MapView.MapOffset + 0.5f, 0, start.y + MapView.MapOffset + 0.5f), Quaternion.identity, ObjectPrefabType.MapObject);
			ObjectsPool.instance.request_obj_instance ("7777777", "1", new Vector3 (end.x + MapView.MapOffset + 0.5f, 0, end.y + MapView.MapOffset + 0.5f), Quaternion.identity, ObjectPrefabType.MapObject);

		}

		if(!_isBuilder) {
			inited = true;
		}

		// count is the number of nodes expanded in this search.
		FpsCounter.AddCounter (count);

		_useDoubleRadius = false;
	}

	public bool CheckLocationStatus(int newLocation) {
		return CheckNodeStatus(_calcGrid[newLocation]);
	}

	public bool CheckNodeStatus(PathFinderNode node){
		return node.Status >= OpenedNodeValue ;
	}

	public ushort GridXMinus1
	{
		get{ return _gridXMinus1;}
	}

	public ushort GridYLog2
	{
		get{ return _gridYLog2;}
	}

	public PathFinderNode[] calcGrid
	{
		get{return _calcGrid;}
	}

	int _notInWaveNodeValue;

	/// <summary>
	/// 重置给定点的状态
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	/// <param name="y">The y coordinate.</param>
	internal void ResetCoord(int x, int y)
	{

		int l = Location(x, y);
		_calcGrid [l].Occupied = false;
		// _notInWaveNodeValue is never assigned, so it stays 0, below every opened value, and the
		// node reads as unvisited.
		_calcGrid [l].Status = _notInWaveNodeValue;
	}

	internal void SetIsFlying (bool isFlying)
	{
		this._isFlying = isFlying;
	}
}
