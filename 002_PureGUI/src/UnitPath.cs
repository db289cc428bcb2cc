/*
 * Builds and caches pathfinding state for each unit type over a grid of typed cells and map
 * objects. Instances are stored in a static table keyed by the path id that GetPathIdFromCode
 * derives from a unit code, and AddPathMap or CreateAStarPathMap creates one only the first time
 * for each id. While Dirty, BuildPaths picks a preferred target type, turns the cells around
 * matching objects into wave start points, and hands them, with the shared object footprint list,
 * to PathFinderFixed, which GetPath then reads. Destruction events, forced targets and added
 * objects set Dirty so the next BuildPaths rebuilds. Public positions are map coordinates; arrays
 * are indexed after subtracting MapOffset.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UnitPath
{
    public const string CHICKEN_BOT_CLASS = "chicken_bot";

	/// <summary>
	/// GetPriorityPoint scans objects wider than this cell by cell; narrower objects are measured
	/// from their Position alone.
	/// </summary>
	private const int MIN_WIDTH_FOR_OBJ_DIRECT_POSITION = 3;
	/// <summary>
	/// Numerator of movementPerSecond in GetObjectWeightMultiplier, and the default
	/// weightMultiplier of GetPathBetweenTwoPoints.
	/// </summary>
	private const int A_STAR_MULTIPLIER                 = 1000;
		
	/// <summary>
	/// Keyed by the id from GetPathIdFromCode, not by the raw unit code, so codes that resolve to
	/// the same id share one instance.
	/// </summary>
	public static Dictionary<int, UnitPath> PathMaps = new Dictionary<int, UnitPath>();
	/// <summary>
	/// Shared by all instances: when true, the next unit constructor refills _mapObjectsCoords.
	/// FillMapObjectCoords clears it and Reset sets it again.
	/// </summary>
	public static bool MapCoordsDirty = true;

	// temprorary storage for map objects coordinates in args array for waves processing 
	// (Need to avoid creating a lot of objects and return value tuples and arrays in WavePoint class and functions) 
	private static List< CoordWeightMapObj > _mapObjectsCoords = new List< CoordWeightMapObj >(4096);
		
	/// <summary>
	/// Both borders are handed to PathFinderFixed and PathFinderWalls after MapOffset is
	/// subtracted.
	/// </summary>
	public int _lowBorder;   
	public int _highBorder;
	/// <summary>
	/// One node per cell, allocated in the constructor and given to PathFinderFixed when that
	/// finder is first created.
	/// </summary>
	private PathFinderNode[]             _pathFinderMap;
	private PathFinderFixed              _pathFinder;
	/// <summary>
	/// Read only when PathFinderFixed is first constructed, so changing it afterwards does not
	/// affect an existing finder.
	/// </summary>
	public  int MaxWaveDepth = 400;

	private MapObjectType[,]              _originalMap;
	public MapObject[,]                   OriginalMapObjectsByPosition;
	public int                            MapSizeX;
	public int                            MapSizeY;
	public readonly int                   MapOffset;
	/// <summary>
	/// GetTargetForPosition looks up the id returned by the path finder in this dictionary.
	/// </summary>
	private SortedDictionary< int, MapObject >                 _mapObjects;
	private Dictionary< MapObjectType, List< MapObject > >     _mapObjectsByType;


	/// <summary>
	/// Start cells of the wave, rebuilt from scratch by every GenerateWavePoints call.
	/// </summary>
	private List< CoordWeightMapObj >        _wavePoints = new List< CoordWeightMapObj >(512);
	private string[]                         _preferableClasses;

	
	/// <summary>
	/// Attack range in whole cells, also the outer key of _coordsForRange.
	/// </summary>
	private int    _range = 1;
	private bool   _isFlying;
	private bool   _wallsAreWalkable;
	private int    _wallsWeight;
	private double _movementSpeed = 1;
	private double _dps           = 1;
	/// <summary>
	/// Starts true so the first BuildPaths call always builds.
	/// </summary>
	private bool   _dirty         = true;
	private int    _code;
	
	// it it`s construction or king and it`s target null pathfind it`s busted!
	public bool HasFavouriteTarget;
	/// <summary>
	/// Priority type chosen by the last BuildPaths; ObjectDestroyedHandler compares the destroyed
	/// object's type against it.
	/// </summary>
	private MapObjectType _lastType;


	
	private bool _isChickenBot = false;
	private PathFinderWalls _wallsPathFinder;
	/// <summary>
	/// Walls queued by ObjectDestroyedHandler for chicken bots and drained by
	/// UpdateMapForChickenBots.
	/// </summary>
	private List< MapObject > _destroyedWalls = new List< MapObject >();

	private List< UnityEngine.GameObject > _cubes   = new List< UnityEngine.GameObject >();
	private List< UnityEngine.GameObject > _bubbles = new List< UnityEngine.GameObject >();

	/// <summary>
	/// Marks cells already turned into wave points, so each cell is added at most once per
	/// GenerateWavePoints call.
	/// </summary>
	private bool[,]                        _visitedCoords;
	private List< UnityEngine.GameObject > _pathCubes = new List<UnityEngine.GameObject>();
	
	/// <summary>
	/// Set from a forced target's position. When Inited, GetPath uses it ahead of the caller's
	/// forcedPriorityPoint.
	/// </summary>
	private Int2      _priorityPoint = new Int2();
	private MapObject _forceTarget;
	private List<MapObject> _forcedTargets;

	private Callback _pathChanged;

	/// <summary>
	/// With forUnit false the instance keeps the default range, speed and DPS, and neither
	/// subscribes to destruction events nor fills the shared coordinates.
	/// </summary>
	private UnitPath(int code, MapObjectType[,] map, SortedDictionary<int, MapObject> mapObjects, MapObject[,] originalMapObjectsByPosition,
                    Dictionary<MapObjectType, List<MapObject>> mapObjectsByType,
					int mapOffset, bool forUnit, int lowBorder, int highBorder, bool hero)
	{
        _code = GetPathIdFromCode(code);
		
        _lowBorder = lowBorder;
        _highBorder = highBorder;
		
		_originalMap              = map;
		_mapObjects               = mapObjects;
		_mapObjectsByType         = mapObjectsByType;
        OriginalMapObjectsByPosition = originalMapObjectsByPosition;

		MapSizeX                  = map.GetUpperBound(0) + 1;
		MapSizeY                  = map.GetUpperBound(1) + 1;
		MapOffset                 = mapOffset;
		
		if(forUnit)
		{
		    var conf = LibProcessor.GetConfigAllUnitsByCode(_code);

		    var classesNames = conf["classes"] as string[];
		    if (classesNames != null)
		    {
		        _isChickenBot = Array.IndexOf(classesNames, CHICKEN_BOT_CLASS) != -1;
		    }

		    _preferableClasses = DictionaryUtils.GetValueOrDefault(conf, "PreferedTargetBuilding", null) as string[];
			// Integer division, e.g. AttackRange 300 with a cell size of 100 gives a range of 3
			// cells; any remainder is dropped.
			_range                  = (int)conf["AttackRange"] / Config.CellSize;
			_isFlying               = (bool)DictionaryUtils.GetValueOrDefault( conf, "IsFlying", false );

			_wallsAreWalkable        = (bool)DictionaryUtils.GetValueOrDefault(conf, "WallsAreWalkable", false);
			_wallsWeight            = (int)DictionaryUtils.GetValueOrDefault(conf, "WallsWeight", 0);
            // A ground unit that can walk over walls loses one cell of range, clamped at zero: 3
            // becomes 2, and 0 stays 0.
            if (_wallsAreWalkable && !_isFlying)
            {
                _range = Mathf.Clamp(_range - 1, 0, _range);
            }

			// MoveSpeed is stored in hundredths, e.g. 150 becomes 1.5.
			_movementSpeed          = (int)DictionaryUtils.GetValueOrDefault( conf, "MoveSpeed", 1) / 100.0;
			// When AttackSpeed is missing or zero, activate_time is used as the divisor. For
			// example, Damage 50 with AttackSpeed 2 gives _dps 25.
			double attack_speed               = (int)DictionaryUtils.GetValueOrDefault( conf, "AttackSpeed", 0);
			if(attack_speed == 0)
				attack_speed = (int)DictionaryUtils.GetValueOrDefault( conf, "activate_time", 1 );
			_dps                    = (int)DictionaryUtils.GetValueOrDefault( conf, "Damage"   , 0) / attack_speed;
	
			// Subscribes to every object except those listed under the Any key, so their
			// destruction marks this path map dirty.
			foreach( var entry in mapObjectsByType )
			{
				if( entry.Key != MapObjectType.Any )
				{
					foreach( var obj in entry.Value )
					{	
						obj.Destroyed += ObjectDestroyedHandler;
					}
				}
			}

		    // The coordinate list is static, so only the first unit map after a Reset fills it.
		    // AddMapObject refills it later.
		    if (MapCoordsDirty)
		    {
                FillMapObjectCoords();    
		    }
			
		}   
		// Allocated for both unit and A* maps.
		_pathFinderMap = new PathFinderNode[MapSizeX * MapSizeY];
	}
	public  int LowBorder
	{
		get { return _lowBorder; }
	}   
	
	public  int HighBorder
	{
		get { return _highBorder; }
	}
	
	public PathFinderNode[] PathFinderMap
	{
		get { return _pathFinderMap; }
	}

	public PathFinderFixed PathFinder
	{
		get { return _pathFinder; }
	}

	/// <summary>
	/// Does nothing until BuildPaths or GetPathBetweenTwoPoints has created the finder.
	/// </summary>
	public void UseDoubleWaveRadius()
	{
        if (_pathFinder == null)
            return;

		_pathFinder.UseDoubleWaveRadius();
    }

	public MapObjectType[,] OriginalMap
	{
		get { return _originalMap; }
	}
	
	public SortedDictionary<int, MapObject> MapObjects
	{
		get { return _mapObjects; }
	}

	
	public int Range
	{
		get { return _range; }
	}
	
	private bool IsFlying
	{
		get { return _isFlying; }
	}

	private bool WallsAreWalkable
	{
		get { return _wallsAreWalkable; }
	}

	public bool Dirty
	{
		get	{ return _dirty; }
		set	{ _dirty = value; }
	}

	protected virtual void OnPathChanged()
	{
		if( _pathChanged != null ) _pathChanged();
	}
	
	/// <summary>
	/// Raised by BuildPathMap after every wave rebuild.
	/// </summary>
	public event Callback PathChanged{
		add{
			_pathChanged += value;}
		remove{
			_pathChanged -= value;}
	}
	
	/// <summary>
	/// Only the first call for a path id creates an instance. Later calls with other maps or
	/// borders are ignored.
	/// </summary>
	public static void AddPathMap(int unitCode, MapObjectType[,] map, SortedDictionary<int, MapObject> mapObjects, MapObject[,] originalMapObjectsByPosition,
                                   Dictionary<MapObjectType, List<MapObject>> mapObjectsByType,  int mapOffset, int lowBorder, int highBorder, bool hero)
	{
        int realUnitCodeForPath = GetPathIdFromCode(unitCode);

	    if (!PathMaps.ContainsKey(realUnitCodeForPath))
			PathMaps.Add(realUnitCodeForPath, new UnitPath(realUnitCodeForPath, map, mapObjects, originalMapObjectsByPosition, mapObjectsByType, mapOffset, true, lowBorder, highBorder, hero));
	}

	public static void CreateAStarPathMap(int unitCode, MapObjectType[,] map, SortedDictionary<int, MapObject> mapObjects,
                    MapObject[,] originalMapObjectsByPosition, Dictionary<MapObjectType, List<MapObject>> mapObjectsByType,
                    int mapOffset,  int lowBorder, int highBorder)
	{
        int realUnitCodeForPath = GetPathIdFromCode(unitCode);

        if (!PathMaps.ContainsKey(realUnitCodeForPath))
	        PathMaps.Add(realUnitCodeForPath, new UnitPath(realUnitCodeForPath, map, mapObjects, originalMapObjectsByPosition, mapObjectsByType, mapOffset, false, lowBorder, highBorder, false));
	}
    
    //It`s for better Hero Shot rotation
    public static int GetPathIdFromCode(int code)
    {
        if (!MonoSingleton<Config>.isInstantinated)
        {
            return code;
        }

        Dictionary<string, object> weaponConfig = LibProcessor.GetConfigAllUnitsByCode(code);
        if (weaponConfig == null)
        {
            return code;
        }

        Dictionary<string, object> unitConfigChain = ConfigSearchHelper.GetUnitConfigChain("UpgradeFrom", weaponConfig);
        if (unitConfigChain == null)
        {
            return code;
        }

        return (int)DictionaryUtils.GetValueOrDefault(unitConfigChain, "code", code);
    }
	
	/// <summary>
	/// Returns null when no path map has been registered for the resolved id.
	/// </summary>
	public static UnitPath GetPathMap(int code)
	{
        int realUnitCodeForPath = GetPathIdFromCode(code);

        if (PathMaps.ContainsKey(realUnitCodeForPath))
			return PathMaps[realUnitCodeForPath];
	
		return null;
	}

	/// <summary>
	/// On stage builds, debug visuals are removed before the table is cleared, while the instances
	/// can still be reached.
	/// </summary>
	public static void Reset()
	{
        if (Feature.IsItStage())
        {
            foreach (var node in PathMaps)
            {
                node.Value.clear_visual_debug();
            }
        }

	    PathMaps.Clear();
        MapCoordsDirty = true;
		_mapObjectsCoords.Clear();
	}

	/// <summary>
	/// Offset rings cached by range and then by object size. They depend on nothing else, so all
	/// instances share them.
	/// </summary>
	private static Dictionary< int, Dictionary< int, List< Int2 > > > _coordsForRange = new Dictionary< int, Dictionary< int, List< Int2 > > >();

	/// <summary>
	/// Refills the shared footprint list from this instance's _mapObjectsByType, so obj appears in
	/// it only if it was already added to that dictionary.
	/// </summary>
	public void AddMapObject( MapObject obj )
	{
        obj.Destroyed += ObjectDestroyedHandler;
        FillMapObjectCoords();
		Dirty = true;
	}
	
	/// <summary>
	/// Checks against the first dimension only. For example, MapOffset 10 with 40 columns accepts
	/// 10 through 49.
	/// </summary>
	public bool IsCoordWithinMap(int coord)
	{
		return !(coord < MapOffset || coord > (MapOffset + OriginalMap.GetUpperBound(0)));
	}

	/// <summary>
	/// The order matters: wave points are generated first, then the finder is created or advanced,
	/// then its map is set up before the wave starts. SetupPathfinderMap needs the finder from
	/// PathFinderNextGeneration.
	/// </summary>
	public void BuildPaths()
	{
		if( Dirty == false )
			return;

		MapObjectType type = GetCurrentPriorityType();
		HasFavouriteTarget = type != MapObjectType.Any;

        // The wall grid of a chicken bot is brought up to date before GenerateWavePoints reads its
        // weights.
        if (_isChickenBot && type != MapObjectType.Any)
        {
            UpdateMapForChickenBots();
        }

		GenerateWavePoints(type);
		_lastType = type;

		PathFinderNextGeneration();
		SetupPathfinderMap();
        BuildPathMap(true);
		
		Dirty = false;
	}

    public bool IsChickenBot
    {
        get { return _isChickenBot; }
    }

    /// <summary>
    /// Builds and fills the wall finder once, then runs a wave from each queued destroyed wall at
    /// its internal coordinates. Clearing the queue ensures each wall is processed only once.
    /// </summary>
    private void UpdateMapForChickenBots()
    {
        if(_wallsPathFinder == null)
        {
            _wallsPathFinder = new PathFinderWalls(OriginalMap, _mapObjectsByType, MapSizeX, MapOffset, _lowBorder - MapOffset, _highBorder - MapOffset);
            _wallsPathFinder.InitialFillMap();
        }

        if (_wallsPathFinder != null && _destroyedWalls.Count > 0)
        {
            for (int i = 0; i < _destroyedWalls.Count; i++)
            {
                var wallObj = _destroyedWalls[i];
                _wallsPathFinder.WaveFromDestroyedWall(wallObj.Position.x - MapOffset, wallObj.Position.y - MapOffset);
            }

            _destroyedWalls.Clear();
        }
    }

    /// <summary>
    /// Destroys the spheres from the previous call and creates one for each non-White cell of the
    /// wall grid. It needs _wallsPathFinder to exist. Orange cells are drawn cyan.
    /// </summary>
    public void color_debug()
    {
         for(int i = _cubes.Count - 1; i >= 0; i--)
        {
            GameObject.Destroy(_cubes[i]);
        }
        _cubes.Clear();

        var scale = new UnityEngine.Vector3(0.5f, 0.5f, 0.5f);

        for (int x = 0; x < MapSizeX; x++)
        {
            for (int y = 0; y < MapSizeX; y++)
            {
                var type = _wallsPathFinder._grid[x, y];
                if (type == NodeColor.White) continue;
                var cube = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                cube.GetComponent<Renderer>().material.shader = Shader.Find("Mobile/Transparent/Vertex Color");
                cube.transform.localScale = scale;
                cube.transform.position = new UnityEngine.Vector3(x + MapOffset + 0.5f, 0, y + MapOffset + 0.5f);
                var color = UnityEngine.Color.black;
                switch (type)
                {
                    case NodeColor.White: color = UnityEngine.Color.white; break;
                    case NodeColor.Red: color = UnityEngine.Color.red; break;
                    case NodeColor.Orange: color = UnityEngine.Color.cyan; break;
                    case NodeColor.Black: color = UnityEngine.Color.black; break;
                    case NodeColor.Yellow: color = UnityEngine.Color.yellow; break;
                }
                cube.GetComponent<Renderer>().material.SetColor("_Color", color);

                _cubes.Add(cube);
            }
        }

    }

    /// <summary>
    /// Returns 0 for other units or before the wall finder exists. Otherwise it returns
    /// ORANGE_WEIGHT minus the min/max difference, floored at zero: with ORANGE_WEIGHT 10, a
    /// difference of 4 gives 6 and a difference of 12 gives 0.
    /// </summary>
    private int GetWeightForWavePoint(int x, int y, out bool hasNeighborWalls)
    {
        hasNeighborWalls = false;
        if (!_isChickenBot || _wallsPathFinder == null)
            return 0;

        int dif = _wallsPathFinder.GetMinMaxDifferenceAroundLocation(x, y, out hasNeighborWalls);
        int result = Mathf.Max(_wallsPathFinder.ORANGE_WEIGHT - dif, 0);
        return result;
    }

	private void ClearWavePoints()
	{
		// Walking backwards keeps RemoveAt from shifting entries that are still to be checked.
		for( int i = _wavePoints.Count - 1; i > -1; i-- )
		{
			if( _wavePoints[ i ].Object.IsDestroyed )
			{
				_wavePoints.RemoveAt( i );
			}
		}
	}
	
	private void SetupPathfinderMap()
	{
        _pathFinder.SetupMap(_mapObjectsCoords, GetObjectWeightMultiplier(), _wallsAreWalkable, _wallsWeight);
	}

	/// <summary>
	/// Targets come from _forceTarget first, then the forced target list, then every object of the
	/// priority type. The first two are copied into new lists, so the stored lists are not touched.
	/// </summary>
	private void GenerateWavePoints(MapObjectType type)
	{
		_wavePoints.Clear();
		ResetVisitedCoords();

		if( _mapObjectsByType.ContainsKey( type ) == false 
            && _forceTarget == null 
            && !HasForcedTrgets()
        )
			return;
        
        List<MapObject> mapobjs = null;

        if (_forceTarget != null)
        {
            var list = new List<MapObject>();
            list.Add(_forceTarget);
            mapobjs = list;
        }
        else if (HasForcedTrgets())
        {
            mapobjs = new List<MapObject>();
            mapobjs.AddRange(_forcedTargets);
        }
        else if (_mapObjectsByType.ContainsKey(type))
        {
            mapobjs = _mapObjectsByType[type];
        }
        else
        {
            return;
        }

	    int minWeight = int.MaxValue;

        int weight = 0;
        if (_isChickenBot && type == MapObjectType.Wall)
        {
            foreach (var mapObj in mapobjs)
            {
                bool hasNeighbors;
                weight = GetWeightForWavePoint(mapObj.Position.x - MapOffset, mapObj.Position.y - MapOffset, out hasNeighbors);
                if (minWeight > weight)
                {
                    minWeight = weight;
                }
            }
        }
		
        foreach( var mapObj in mapobjs)
		{
		    if (_isChickenBot && type == MapObjectType.Wall)
		    {
		        bool hasNeighbors;
		        int x = mapObj.Position.x - MapOffset;
		        int y = mapObj.Position.y - MapOffset;

		        weight = GetWeightForWavePoint(x, y, out hasNeighbors);

		        // A chicken-bot wall with no neighbouring walls gets a single wave point on its
		        // own cell, with weight 100000, instead of a ring of cells.
		        if (!hasNeighbors)
		        {
		            //This method check forceTarget first, so this check actual only if this wall not a target
		            if (_visitedCoords[x, y])
		            {
		                continue;
		            }

		            _visitedCoords[x, y] = true;
                    _wavePoints.Add(new CoordWeightMapObj { Coord = new Int2(x, y), Object = mapObj, Weight = 100000});
		            continue;
		        }
		    }

			// Offsets around the object's centre that lie within attack range of its footprint.
			// The list is a shared cached instance and must not be modified.
			List< Int2 > coords = GetCoordsForRangedUnits( mapObj.Width );
            for(int i = 0; i < coords.Count; i++) 
			{
				Int2 coord = coords[ i ];
				int x = (mapObj.Position.x - MapOffset) + coord.x;
				int y = (mapObj.Position.y - MapOffset) + coord.y;
					
				// checking borders and walls
				if( x < 0 || x > MapSizeX - 1)
				{
					continue;
				}
				
				if( y < 0 || y > MapSizeY - 1)
				{
					continue;
				}
				
				//testing visited points
				if(_visitedCoords[ x, y ])
				{
					continue;
				}

				// When the target is not a wall, ground units cannot start a wave on wall cells,
				// while flying units can.
				if (type != MapObjectType.Wall && 
					 OriginalMap[ x, y ] == MapObjectType.Wall &&
					 !_isFlying
				)
				{	
					continue;	
				}
				
				// The first object to claim a cell owns that wave point; later objects sharing the
				// cell add nothing.
				_visitedCoords[ x, y ] = true;
			    _wavePoints.Add(new CoordWeightMapObj
			    {
			        Coord = new Int2(x, y),
                    Object = mapObj,
			        Weight = weight
			    });
			}
		}
	}
	
	/// <summary>
	/// Allocates the grid once and then only clears it, so repeated builds reuse the same array.
	/// </summary>
	private void ResetVisitedCoords()
	{
		if(_visitedCoords == null)
		{
			_visitedCoords = new bool[MapSizeX, MapSizeY];
		}
		
		Array.Clear(_visitedCoords, 0, _visitedCoords.Length);
	}
	
	/// <summary>
	/// A cube is requested only when a cubes list is passed. The bubble is parented to that cube if
	/// there is one, and the method returns early when the helper returns null.
	/// </summary>
	public static void CreateCubeVisualDebug(int posX, int posY, string val, int offset,
                                             List< GameObject > bubbles = null, List< GameObject > cubes = null) 
	{
		var pos = new Vector3(posX + offset + 0.5f, 0, posY + offset + 0.5f);
		
		GameObject cube = null;
		if (cubes != null)
		{
			cube = BattleVisualDebugHelper.RequestDefaultCube(pos);
			
			if (cube == null)
				return;
			
			if (cubes != null) cubes.Add(cube);
		}

        if (bubbles != null)
        {
            var hint = BattleVisualDebugHelper.RequestDefaultBubbleAndSetup(pos, (cube == null) ? null: cube.transform);
        
            if (hint == null) 
                    return;

            bubbles.Add(hint);
            
            BattleVisualDebugHelper.UpdateHint(hint, val);
        }
		
	}
	
	/// <summary>
	/// The cache is created on demand for the current _range, so instances with different ranges
	/// never share lists.
	/// </summary>
	private List< Int2 > GetCoordsForRangedUnits( int size )
	{
		if( _coordsForRange.ContainsKey( _range ) == false )
		{
			_coordsForRange.Add( _range, new Dictionary< int, List< Int2 > >() );
		}
		
		Dictionary< int, List< Int2 > > d = _coordsForRange[ _range ];
		if( d.ContainsKey( size ) == false )
		{
			d.Add( size, GetCoordsForRangeAndSize( size ) );
		}
		
		return d[ size ];
	}
	
	/// <summary>
	/// Example with size 3 and range 1: half is 1, the limit is floor(2.5²) = 6, and xx and yy run
	/// from -2 to 2. The corners (±2,±2) have a squared distance of 8 and are dropped, leaving 21
	/// offsets. Even sizes run one cell further negative than positive, e.g. size 2 gives -2..1,
	/// which matches the footprint loops in FillMapObjectCoords.
	/// </summary>
	private List< Int2 > GetCoordsForRangeAndSize( int size )
	{
		List< Int2 > retVal = new List< Int2 >();
		
		int half = size >> 1;
		double halfSqr = _range + half + 0.5;
		halfSqr *= halfSqr;
		int halfSqrInt = (int)Math.Floor( halfSqr );
		int ss = size & 1;
		
		for( int xx = -half - _range; xx < half + ss + _range; xx++ )
		{
			for( int yy = -half - _range; yy < half + ss + _range; yy++ )
			{
				Int2 c = new Int2(xx, yy);
				if( retVal.Contains(c) )
					continue;
				
				int d = (xx * xx) + (yy * yy);
				if( halfSqrInt >= d )
				{
					retVal.Add( c );
				}
			}
		}
		
		return retVal;
	}
	
	/// <summary>
	/// Flying units get 0. Otherwise the result is 40 / (1000 / speed) / dps; for example, speed
	/// 1.5 and dps 25 give 40 / 666.67 / 25 ≈ 0.0024. The result is 1 when dps or movementPerSecond
	/// is zero.
	/// </summary>
	public double GetObjectWeightMultiplier()
	{
		if( _isFlying )
			return 0;
		
		double movementPerSecond = A_STAR_MULTIPLIER / _movementSpeed;
		
		if( Math.Abs( _dps ) <= double.Epsilon || _dps == 0 ||
			Math.Abs( movementPerSecond ) <= double.Epsilon || movementPerSecond == 0 ) {
			return 1;
		}
		return 40.0 / movementPerSecond / _dps;
	}
	
	/// <summary>
	/// Each output row is one x index, with y values separated by tabs.
	/// </summary>
	public void RenderOriginalMap()
	{	
		var sb = new StringBuilder();
		
		for( int x = 0; x < MapSizeX; x++ )
		{
			sb.Append( Environment.NewLine );
			for( int y = 0; y < MapSizeY; y++ )
			{  	
				sb.Append( OriginalMap[ x, y ] ); 
				sb.Append( "\t" );
			}
		}
		
		zalleZo.Debug( this, sb.ToString() );
	}

	/// <summary>
	/// Lists the footprint cells of every object, under every key. Non-wall objects larger than one
	/// cell in both dimensions drop their outer ring: width 4 covers -2..1 and keeps only -1..0,
	/// and width 3 keeps just the centre. Walls and objects one cell wide keep every cell.
	/// </summary>
	private void FillMapObjectCoords()
	{
		_mapObjectsCoords.Clear();
			
		foreach( var obj in _mapObjectsByType )
		{			                                                                                     
			foreach( var val in obj.Value )
			{
				int halfWidth = ( val.Width >> 1 );
				int halfHeight = ( val.Height >> 1 );
				int wSubs = val.Width & 1;
				int hSubs = val.Height & 1;
				
				for( int xx = -halfWidth; xx < halfWidth + wSubs; xx++ )
				{
					for( int yy = -halfHeight; yy < halfHeight + hSubs ; yy++ )
					{
						if( obj.Key != MapObjectType.Wall )
						{
							//border dosn't work with buildings width equal 1
							if( val.Width > 1 && val.Height > 1 &&
								( xx == -halfWidth || yy == -halfHeight || 
								 xx == halfWidth + wSubs - 1 || yy == halfHeight + hSubs - 1) )
							{
								continue;
							}

						}
						
						int x = (val.Position.x - MapOffset) + xx;
						int y = (val.Position.y - MapOffset) + yy;
			            _mapObjectsCoords.Add(new CoordWeightMapObj
			            {
			                Coord = new Int2(x, y),
			                Object = val
			            });

					}
				}
			}
		}
        MapCoordsDirty = false;
    }

    /// <summary>
    /// For a chicken bot aiming at walls, each wave cell is coloured Red, or Orange where its
    /// weight is 0, before the wave starts. check is passed straight to Start.
    /// </summary>
    private void BuildPathMap(bool raiseEvent, bool check = true)
    {
        if (_isChickenBot)
        {
           if (GetCurrentPriorityType() == MapObjectType.Wall)
            {
                for (int i = 0; i < _wavePoints.Count; i++)
                {
                    var newColor = NodeColor.Red;
                    var currentPoint = _wavePoints[i];
                    if (currentPoint.Weight == 0)
                    {
                        newColor = NodeColor.Orange;
                    }

                    _pathFinder.calcGrid[_pathFinder.Location(_wavePoints[i].Coord.x, _wavePoints[i].Coord.y)].Color = newColor;
                }
            }
        }        

        _pathFinder.Start(_wavePoints, check);
        if (raiseEvent)
        {
		    OnPathChanged();
        }
    }
    
    /// <summary>
    /// Runs only in Replay. The grid index holds x in its low bits and y in the bits above
    /// GridYLog2, so it is split with a mask and a shift.
    /// </summary>
    public void ShowWave()
    {
        if (MonoSingleton<App>.get.AppState == AppState.Replay)
        {
            clear_bubbles();
            for (int i = 0; i < PathFinder.calcGrid.Length; i++)
            {
                if (PathFinder.CheckLocationStatus(i))
                {
                    UInt16 x = (UInt16) (i & PathFinder.GridXMinus1);
                    UInt16 y = (UInt16) (i >> PathFinder.GridYLog2);
                    CreateCubeVisualDebug(x, y, string.Format("{0}", PathFinder.calcGrid[i].F.ToString()), MapOffset, _bubbles, null);
                }
            }
        }
    }

	/// <summary>
	/// Returns null when the id from the path finder is not a key of MapObjects.
	/// </summary>
	public MapObject GetTargetForPosition(Int2 position)
	{
		int e = _pathFinder.GetTargetForPosition( position );
		if( MapObjects.ContainsKey( e ) )
			return MapObjects[ e ];
		
		return null;
	}
	
	/// <summary>
	/// Later calls pass the current flying flag again, because GetPathBetweenTwoPoints may have
	/// changed it since the finder was built.
	/// </summary>
	private void PathFinderNextGeneration()
	{
		if(_pathFinder == null)
		{
			_pathFinder = new PathFinderFixed(_pathFinderMap, 
											 MaxWaveDepth, 
											  MapSizeX, 
											  MapSizeY, 
											  OriginalMap,
                                              OriginalMapObjectsByPosition, 
											  _lowBorder - MapOffset, 
											  _highBorder - MapOffset, 
											  _isFlying);
		}
		else
		{
			_pathFinder.SetIsFlying(_isFlying);
			_pathFinder.NextGeneration();
		}
	}
	
	/// <summary>
	/// Returns Any when there are no preferences or when the first entry is not a MapObjectType
	/// name. Otherwise it returns the first listed type that still has at least one object,
	/// skipping invalid names, and Any when none is left.
	/// </summary>
	private MapObjectType GetCurrentPriorityType()
	{
		if( _preferableClasses == null || _preferableClasses.Length == 0 )
			return MapObjectType.Any;

        if (!Enum.IsDefined(typeof (MapObjectType), _preferableClasses[0]))
        {
            return MapObjectType.Any;
        }

		// i know it`s ugly, but prefered target object as Any is not frequent
		for( int i = 0; i < _preferableClasses.Length; i++ )
		{
		    var value = _preferableClasses[ i ];
		    if (!Enum.IsDefined(typeof (MapObjectType), value))
		    {
                continue;
		    }

		    var type = (MapObjectType) Enum.Parse(typeof (MapObjectType), value);
		    if( _mapObjectsByType.ContainsKey(type) && _mapObjectsByType[ type ].Count > 0 )
		    {
		        return type;
		    }

		}
		
		return MapObjectType.Any;
	}

	/// <summary>
	/// Forced targets are checked first, so a forced target that can no longer be targeted is
	/// dropped before anything else.
	/// </summary>
	public void ObjectDestroyedHandler( MapObject obj, long time )
	{
		CheckForceTarget();
		CheckForcedTargets();
		// Unsubscribing means each object is handled once.
		obj.Destroyed -= ObjectDestroyedHandler;

		MapObjectType currentType = obj.GetObjectType();
		MapObjectType targetType = GetCurrentPriorityType();

		// True when the destroyed object is not a blocking wall for this unit, both the last and
		// the current priority types are specific, the last type differs from the destroyed type,
		// and the current target type also differs from it.
		bool currentDestroyedTypeNotPreferable = ( currentType != MapObjectType.Wall || _isFlying || _wallsAreWalkable) &&
                                                 ( _lastType != MapObjectType.Any && targetType != MapObjectType.Any && _lastType != currentType ) &&
                                                 targetType != currentType;

		// In that case only the destroyed object's inner footprint is cleared in the existing
		// wave, using the same ring skipping as FillMapObjectCoords, and Dirty stays false.
		if(currentDestroyedTypeNotPreferable && _pathFinder != null)
		{
			int halfWidth = ( obj.Width >> 1 );
			int halfHeight = ( obj.Height >> 1 );
			int wSubs = obj.Width & 1;
			int hSubs = obj.Height & 1;
			for( int xx = -halfWidth; xx < halfWidth + wSubs; xx++ )
			{
				for( int yy = -halfHeight; yy < halfHeight + hSubs ; yy++ )
				{
					if( obj.Width > 1 && obj.Height > 1 &&
						(xx == -halfWidth || yy == -halfHeight || 
						 xx == halfWidth + wSubs - 1 || yy == halfHeight + hSubs - 1) )
					{
						continue;
					}
						
					int x = (obj.Position.x - MapOffset) + xx;
					int y = (obj.Position.y - MapOffset) + yy;
					
					_pathFinder.ResetCoord(x, y);
				}
			}
		}
		
		if(currentDestroyedTypeNotPreferable)
		{
			return;
		}

		// A chicken bot queues the wall so UpdateMapForChickenBots can spread its wave before the
		// next build.
		if (_isChickenBot && currentType == MapObjectType.Wall)
		{
		    _destroyedWalls.Add(obj);
		}

		Dirty = true;
	}

    /// <summary>
    /// Returns the object cell nearest to (posX, posY) by Manhattan distance, in internal
    /// coordinates, among objects of the priority type. Large objects are scanned over their
    /// non-Walkable cells. An uninitialised Int2 is returned when nothing matches; otherwise the
    /// result is shifted back to map coordinates.
    /// </summary>
    private Int2 GetPriorityPoint(int posX, int posY)
    {
        Int2 point = new Int2();
        int minDist = int.MaxValue;

        MapObjectType type = GetCurrentPriorityType();
        if( _mapObjectsByType.ContainsKey( type ) == false || _mapObjectsByType[ type ].Count == 0 )
        {
            return point;
        }

		foreach( var val in _mapObjectsByType[ type ] ) 
		{
			int x = val.Position.x - MapOffset;
			int y = val.Position.y - MapOffset;
				
			if( val.Width > MIN_WIDTH_FOR_OBJ_DIRECT_POSITION )
			{
				List< Int2 > coords = val.GetObjectCoords();
				for(int i = 0; i < coords.Count; i++) 
				{
				    // GetObjectCoords yields map coordinates, so the offset is removed before
				    // indexing OriginalMap.
				    int xx = coords[i].x - MapOffset;
					int yy = coords[ i ].y - MapOffset;
						
					if( OriginalMap[ xx, yy ] == MapObjectType.Walkable)
						continue;
					
					int distAbs = Math.Abs(xx - posX) + Math.Abs(yy - posY);
                    if (minDist > distAbs)
					{
						point = new Int2( xx, yy );
                        minDist = distAbs;
					}
				}
			}
			else
			{
			    int distAbs = Math.Abs(x - posX) + Math.Abs(y - posY);
                if (minDist > distAbs)
				{
					point = new Int2( x, y );
                    minDist = distAbs;
				}
			}
		}
	
        if (point.Inited)
        {
            point = AddOffsetPosition(point);
        }
        return point;
    }
	
	/// <summary>
	/// Converts to internal coordinates and asks the finder whether that node belongs to the
	/// current wave.
	/// </summary>
	public bool IsPositionWithinTheLastWave( Int2 position )
	{
		int x = position.x - MapOffset;
		int y = position.y - MapOffset;
		
		
		PathFinderNode e = _pathFinder.GetNode(x, y);
		return _pathFinder.CheckNodeStatus( e );
	}
	
	
	
	/// <summary>
	/// There is no bounds check here, so the caller must pass a position inside the map or the
	/// array index throws.
	/// </summary>
	public MapObjectType PositionType(int x, int y)
	{
		int xx = x - MapOffset;
		int yy = y - MapOffset;

		return OriginalMap[ xx, yy ];
	}

    public bool IsWallOrWalkable(Int2 pos)
    {
        return IsWallOrWalkable(pos.x, pos.y);
    }

    public bool IsWallOrWalkable(int x, int y)
    {
        var type = PositionType(x, y);
        return (type == MapObjectType.Wall || WalkableType(type));
    }
	
	/// <summary>
	/// The wave path is read first. If it is empty, the fallback order is the stored priority
	/// point, then the caller's forcedPriorityPoint, then the nearest priority object, and the path
	/// to it comes from the A* map. Every branch builds the path in internal coordinates, and the
	/// offset is added once at the end.
	/// </summary>
	public bool GetPath(Int2 position, List< Int2 > path, Int2 forcedPriorityPoint)
	{
		bool hasPath = true;
		
		int x = position.x - MapOffset;
		int y = position.y - MapOffset;
			
		hasPath = _pathFinder.GetPathFromPosition( x, y, path );
		
		//Moving thought point if it`s near the enemy building
		if (path.Count == 1)
		{
			if (path[0].x == x && path[0].y == y)
			{
				var cell = _pathFinder.GetNode(x, y);
				if (cell.Occupied)
				{
					var pointType = GetPointType(new Int2(path[0].x  + MapOffset , path[0].y + MapOffset));
					var priorityType = GetCurrentPriorityType();
					if (priorityType != MapObjectType.Any && pointType != priorityType)
					{
                        path.Clear();
					    hasPath = true;
					}
				}
			}
		}

		if (path.Count == 0)
		{
            //Get priority point

            Int2 priority = new Int2();

            if (_priorityPoint.Inited)
            {
                priority = _priorityPoint;
            }
            else if (forcedPriorityPoint.Inited)
            {
                priority = forcedPriorityPoint;
            }
            else
            {
                priority = GetPriorityPoint(x, y);
            }

			if(priority.Inited)
			{
				// This relies on a path map registered under code 100000. addOffset is false so
				// that the single AddOffset at the end applies to every branch.
				var pathMap = GetPathMap(100000);
                pathMap.GetPathBetweenTwoPoints(position, priority, path, _isFlying, _wallsAreWalkable, false, null, GetObjectWeightMultiplier(), _wallsWeight);
				//Hack: sometimes pathfinding was failed but we sent  unit not in the right direction

                if (path.Count == 0)
                {
                    // If A* also fails, a straight line toward the priority point, in internal
                    // coordinates, is used.
                    priority = SubtractOffset(priority);
                    AddStraightPathToDestination(x, y, priority.x, priority.y, path, int.MaxValue);
                }
                
            }
		}


        if (Feature.IsItStage())
        {
            var config = LibProcessor.GetConfigAllUnitsByCode(_code);
            if (config != null)
            {                             
		        var classID = (int)DictionaryUtils.GetValueOrDefault(config, "class_id", 0);

                if (BattleVisualDebugHelper.PathEnabledForUnit(classID))
                {
                    show_path(path);
                }
                else
                {
                    clear_visual_debug();
                }
            }
        }

        // Until this point the path was built in internal coordinates, which show_path above also
        // expects.
        AddOffset(path);

		return hasPath;
	}

    private Int2 SubtractOffset(Int2 pos)
    {
        pos.x = pos.x - MapOffset;
		pos.y = pos.y - MapOffset;
        return pos;
    }

    private Int2 AddOffsetPosition(Int2 pos)
    {
        pos.x = pos.x + MapOffset;
        pos.y = pos.y + MapOffset;
        return pos;
    }

    public void AddOffset(List< Int2 > path)
    {     
        if (path == null)
        {
            return;
        }
        
        for (int i = 0; i < path.Count; i++)
		{
		    path[i] = AddOffsetPosition(path[i]);
		}            
    }

    /// <summary>
    /// Cell types that count as passable for IsWallOrWalkable and PositionIsWalkable.
    /// </summary>
    public static bool WalkableType(MapObjectType type)
    {
        return type == MapObjectType.Walkable ||
	               type == MapObjectType.Obstacle ||
	               type == MapObjectType.Decor ||
	               type == MapObjectType.Statue ||
	               type == MapObjectType.MilitaryBase ||
	               type == MapObjectType.Bomb;
    }

    /// <summary>
    /// Moves diagonally until one axis reaches the destination, then straight. The start cell is
    /// not added, and maxLength caps the step count. Example: (0,0) to (3,1) adds (1,1), (2,1),
    /// (3,1).
    /// </summary>
    public static void AddStraightPathToDestination(int startX, int startY, int destX, int destY,  List< Int2 > path, int maxLength = Int32.MaxValue)
    {
        int dX = Math.Abs(destX - startX);
        int signX = Math.Sign(destX - startX);
        int dY = Math.Abs(destY - startY);
        int signY = Math.Sign(destY - startY);

        int curX = startX;
        int curY = startY;

        int stepsCount = Math.Min(Math.Max(dX, dY), maxLength);
        for (int i = 1; i < stepsCount + 1; i++)
        {
            curX = curX != destX ? startX + i * signX : destX ;
            curY = curY != destY ? startY + i * signY : destY;
            path.Add(new Int2(curX, curY));

        }
    }

    public void GetPathBetweenTwoPoints(Int2 start, Int2 end, List<Int2> path, bool isFlying,  bool wallsAreWalkable,
        bool addOffset = true, MapObject endObj = null, double weightMultiplier = A_STAR_MULTIPLIER, int wallsWeight = 0)
	{
		// These settings overwrite the instance fields and stay in effect for later BuildPaths
		// calls on this instance.
		_wallsAreWalkable = wallsAreWalkable;
		_isFlying = isFlying;
        _wallsWeight = wallsWeight;

        var timeMarker = Time.realtimeSinceStartup;

        PathFinderNextGeneration();
        // A dirty A* map refills the shared footprint list before its weights are set up.
        if (Dirty)
        {
            FillMapObjectCoords();
            Dirty = false;
        }
		SetupPathfinderMapForAStar(weightMultiplier);
		
		Int2 startInner = new Int2(start.x - MapOffset, start.y - MapOffset);
        Int2 endInner = new Int2(end.x - MapOffset, end.y - MapOffset);

        // The search runs from start toward end; the path is then read back from the start node.
        _pathFinder.StartSimple( startInner, endInner, endObj);
		_pathFinder.GetPathFromPosition(startInner.x, startInner.y, path);

	    if (addOffset)
	    {
		    AddOffset(path);    
	    }

        // The elapsed real time of the search is added to FpsCounter.
        FpsCounter.Add(Time.realtimeSinceStartup - timeMarker);
    }

	/// <summary>
	/// Replaces the wave points with a single point at end that has no object attached.
	/// </summary>
	private void CreateWavePointAStar(Int2 end)
	{
		_wavePoints.Clear();
		
		_wavePoints.Add( new CoordWeightMapObj { Coord = end } );
	}

	private void SetupPathfinderMapForAStar(double weightMultiplier)
	{
        _pathFinder.SetupMap(_mapObjectsCoords, weightMultiplier, _wallsAreWalkable, _wallsWeight);
    }

	/// <summary>
	/// Shows F/G for every cell that the finder reports in its current wave.
	/// </summary>
	internal void debug()
	{
		clear_bubbles();
 
		for (int x = 0; x < MapSizeX; x++)
		{
			for (int y = 0; y < MapSizeY; y++)
			{
				
				int i = PathFinder.Location(x, y);
				
				if( PathFinder.CheckLocationStatus(i))
					CreateCubeVisualDebug( x, y, string.Format("{0}/{1}", PathFinder.calcGrid[i].F.ToString(), PathFinder.calcGrid[i].G.ToString()), MapOffset, _bubbles, null);
			}
		}

	}

	/// <summary>
	/// Bubbles are returned to the object pool rather than destroyed.
	/// </summary>
	internal void clear_bubbles()
	{
		for (var i = 0; i < _bubbles.Count; i++)
		{
			GameObject trash = _bubbles[i];
			ObjectsPool.instance.disable_obj(trash, "800002", "1", ObjectPrefabType.Bubble, false);
		}
		_bubbles.Clear();
	}


    private void clear_cubes()
    {
        for (var i = 0; i < _pathCubes.Count; i++)
        {
            GameObject trash = _pathCubes[i];
            BattleVisualDebugHelper.ReleaseDefaultCube(trash);
        }
        _pathCubes.Clear();
    }

	/// <summary>
	/// Expects internal coordinates. When the first path cell is not in this map's last wave, the
	/// path came from the A* map, so node values are read from that finder instead.
	/// </summary>
	internal void show_path(List< Int2 > path)
	{
		clear_visual_debug();

		PathFinderFixed finder = PathFinder;
        if (path.Count > 0)
        {
            var position = AddOffsetPosition(path[0]);
            if (path.Count > 0 && !IsPositionWithinTheLastWave(position))
            {
                finder = GetPathMap(100000).PathFinder;
            }
        }

        for (int i = 0; i < path.Count; i++)
        {
            
            int cell = finder.Location(path[i].x, path[i].y);
            CreateCubeVisualDebug(path[i].x, path[i].y, string.Format("{0}/{1}", finder.calcGrid[cell].G.ToString(), finder.calcGrid[cell].F.ToString()), MapOffset, _bubbles, _pathCubes);
        }
	}

	private void clear_visual_debug()
	{
		clear_cubes();
		clear_bubbles();
	}

    /// <summary>
    /// Out-of-bounds points report Closed instead of throwing.
    /// </summary>
    internal MapObjectType GetPointType(Int2 point)
	{
	    int x = point.x - MapOffset;
	    int y = point.y - MapOffset;
	    
        if (OutBoundsForOriginalMap(x, y))
        {
            return MapObjectType.Closed;
        }

		return OriginalMap[x, y];
	}

    /// <summary>
    /// Both x and y are checked against the bounds of dimension 0.
    /// </summary>
    public bool OutBoundsForOriginalMap(int x, int y)
    {
        int lowerBoundIndex = OriginalMap.GetLowerBound(0);
        int upperBoundIndex = OriginalMap.GetUpperBound(0);

        return x < lowerBoundIndex || x > upperBoundIndex || y < lowerBoundIndex || y > upperBoundIndex;
    }

	internal void UnsubscribeToDestroyed(MapObject mapObject)
	{
		mapObject.Destroyed -= ObjectDestroyedHandler;
	}

	
	/// <summary>
	/// Setting a target also sets the priority point and marks the map dirty, so the next
	/// BuildPaths waves only from this target.
	/// </summary>
	internal void SetForceTargetAndPriorityPoint(MapObject target)
	{
		Dirty = true;
		_priorityPoint = target.Position;
		_forceTarget = target;
	}

	/// <summary>
	/// Clears the forced target once it can no longer be targeted.
	/// </summary>
	private void CheckForceTarget()
	{
		if(_forceTarget == null || _forceTarget.CanBeTarget())
			return;

		ResetForcedTarget();
	}

	internal void ResetForcedTarget()
	{
		Dirty = true;
		_forceTarget = null;
		_priorityPoint.Inited = false;
	}

	/// <summary>
	/// Ignores null, empty or identical lists. The list is kept by reference, so later changes made
	/// by the caller are seen here.
	/// </summary>
	internal void SetForcedTargets(List<MapObject> forcedTargets)
	{
		if (forcedTargets == null || forcedTargets.Count == 0 || forcedTargets == _forcedTargets)
			return;

		Dirty = true;
        _forcedTargets = forcedTargets;
	}

	private bool HasForcedTrgets()
	{
		return _forcedTargets != null && _forcedTargets.Count > 0;
	}

	/// <summary>
	/// The whole list is dropped only when none of its objects can still be targeted.
	/// </summary>
	private void CheckForcedTargets()
	{
		if (_forcedTargets == null || _forcedTargets.Count == 0)
            return;

		for(var i = 0; i < _forcedTargets.Count; i++)
		{
			if (_forcedTargets[i].CanBeTarget())
			{
				return;
			}
		}

		_forcedTargets = null;
		Dirty = true;
    }

	/// <summary>
	/// An uninitialised or out-of-bounds position counts as not matching.
	/// </summary>
	internal bool IsPositionOfType(Int2 pos, MapObjectType type)
	{	
		if(pos.Inited == false)
			return false;
		
		int posX = pos.x - MapOffset;
		int posY = pos.y - MapOffset;
			
		if (OutBoundsForOriginalMap(posX, posY))
        {
            return false;
        }

        return OriginalMap[posX, posY] == type;
	}

    /// <summary>
    /// Wall cells count as walkable only when wallsAreWalkable is set; uninitialised or
    /// out-of-bounds positions are not walkable.
    /// </summary>
    internal bool PositionIsWalkable(Int2 pos, bool wallsAreWalkable)
	{	
		if(pos.Inited == false)
			return false;

        int posX = pos.x - MapOffset;
		int posY = pos.y - MapOffset;

        if (OutBoundsForOriginalMap(posX, posY))
        {
            return false;
        }

        var posType = OriginalMap[posX, posY];

        return WalkableType(posType) ||
               (wallsAreWalkable && posType == MapObjectType.Wall);
	}


}
