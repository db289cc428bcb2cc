using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Static helper that turns a set of edge cells into flat quads, one per outline stretch. Its
/// working lists are static, so calls must not overlap or run from two threads at once.
/// </summary>
public class MapBorder
{
    /// <summary>
    /// Offset of the outline away from the cell edge, in world units. With CellSize 1 a cell at x =
    /// 3 gets an outer corner at 2.9 and an inner corner at 3.1.
    /// </summary>
    private const float BorderWidth = 0.1f;
    /// <summary>
    /// Every vertex formula adds this to x or y to reach the far edge of a cell, so the grid must
    /// line up one to one with these world units.
    /// </summary>
    private const int CellSize = 1; // зависит от размера клетки

    public enum BorderType
    {
        HorizontalUp,
        HorizontalDown,
        VerticalLeft,
        VerticalRight,
        DoubledLeftUp,      // в левый верхний угол вставляется клетка, без неё мы получили бы два вертикальных бордера
        DoubledUpRight,     // в правый верхний угол вставляется клетка, без неё мы получили бы два горизонтальных бордера
        DoubledRightDown,   // в правый нижний угол вставляется клетка
        DoubledDownLeft,    // в левый нижний угол вставляется клетка
        Unknown
    }

    /// <summary>
    /// One outline quad. Grid x goes to world x, grid y goes to world z, and every vertex sits at
    /// height 0.05.
    /// </summary>
    public class BorderMesh
    {
        /// <summary>
        /// Always four vertices, outer pair and cell-edge pair. The two triangles are built from
        /// this array outside this class, so the slot order of each side matters.
        /// </summary>
        public Vector3[] vertices = new Vector3[4];     // вершины (одна сторона - это два треугольника)
        /// <summary>
        /// Stays -1 here; nothing in this class assigns it.
        /// </summary>
        public int MeshIndex = -1;                      // индекс меша в массиве
        public BorderType type = BorderType.Unknown;    // тип бордера
        /// <summary>
        /// 1 for quads built by the single-cell path, otherwise the number of cells merged into the
        /// strip.
        /// </summary>
        public int size = -1;                           // длинна группы одиночных бордеров
    }

    /// <summary>
    /// Расчёт групп вершин для обводки сгруппированных клеток
    /// </summary>
    public static List<BorderMesh> GetBordersMeshes(List<CellInfo> BorderCells)
    {
        List<BorderMesh> res = new List<BorderMesh>();

        try
        {
            // Set on every pass through the loop by GetNextBorderCell.
            BorderType bType = BorderType.Unknown;

            // обнуление статического грида перед очередным проходом
            CellInfo.ClearForBorder();

            // очистим списки
            Clear();

            // соберём информацию о боредах за раз, одиночных.. Собрали и отсекли их.. остаётся не много
            GetCellsBordersWithSizeOfOne(BorderCells);

            // посчитаем вершины для клеток с размером = 1
            GetMeshesForBordersWithSizeOfOne(res);

            // These are reassigned on every pass; declaring them here keeps one set of locals for
            // the whole loop.
            CellInfo ci;
            Dictionary<int, CellInfo> partOfBorder;
            BorderMesh bmesh;

            // The loop ends because GetNextBorderCell only returns a cell whose FreeToBorder is
            // null and sets it before returning. Each cell can therefore start at most one run,
            // and the loop runs at most BorderCells.Count times.
            while (true)
            {
                // выберем ячейку, от которой отталкиваемся при определении типа бордера
                ci = GetNextBorderCell(BorderCells, out bType);

                // если мы ничего не нашли, значит закончили очередной проход
                if (ci == null) break;

                // выберем часть границы в завивисимости от стартовой ячейки
                partOfBorder = GetPartOfBorder(bType, ci, BorderCells);

                // Skip a run that came back empty and go on to the next start cell. The start cell
                // is already marked, so it is not picked again.
                if (partOfBorder == null || partOfBorder.Count == 0) continue;

                // посчитаем часть вершин координат
                bmesh = GetPartOfBorderMesh(bType, partOfBorder);

                // Null only for a type that GetPartOfBorderMesh does not build a quad for.
                if (bmesh == null) continue;

                // добавим
                res.Add(bmesh);
            }

            // Empties the static lists so no cell indexes carry over into the next call. It is
            // skipped when an exception is thrown; the Clear at the start of the next call covers
            // that.
            Clear();
        }
        catch (Exception e)
        {
            // Both the game log and the Unity console get the exception. The caller only sees a
            // shorter list.
            zalleZo.Error(e);
            Debug.Log(e.ToString());
        }

        return res;
    }

    #region список внутренних клеток, для которых мы будем вращать вершины. Чтобы избежать запутанных следов
    // список индексов из CellInfo, для которых будем рисовать вращённые вершины
    private static List<int> innerCornerCellsInfosIndexes = new List<int>();
    #endregion


    #region определение бордеров Size = 1; рисовать вершины для клеток с бордерами размера один будем после всех расчётов
    // список объектов класса для бордеров с размером = 1
    private static List<BorderWichSizeIsOne> bordersWichSizeIsOne = new List<BorderWichSizeIsOne>();

    /// <summary>
    /// Собираем информацию о одиночных (размером = 1) бордерах
    /// </summary>
    private static void GetCellsBordersWithSizeOfOne(List<CellInfo> borderCells)
    {
        // Walks backwards so that RemoveAt(i) does not shift the cells still to be visited.
        for (int i = borderCells.Count - 1; i >= 0; i--)
        {
            CellInfo ci = borderCells[i];
            BorderType bt;

            // если это бордер размером == 1, сохраним его, будем манипулировать вершинами, чтобы клетка была круглой
            if (IsItBorderWithSizeOfOne(ci, out bt))
            {
                // Removed so the strip search never sees this cell again.
                borderCells.RemoveAt(i);

                // Records one entry, or two for the Doubled types. The bool it returns is not used
                // here.
                ControlBorderWichSizeIsOne(ci, bt);
            }
        }
    }

    /// <summary>
    /// Classifies a cell as a lone outline stretch from its eight neighbours. The first matching
    /// test wins, so the four Doubled checks must stay ahead of the straight ones and the
    /// two-neighbour tests ahead of the one-diagonal tests. bt stays Unknown when false is
    /// returned. Every neighbour is read without a null check, so each cell needs all eight
    /// neighbours set.
    /// </summary>
    private static bool IsItBorderWithSizeOfOne(CellInfo ci, out BorderType bt)
    {
        bt = BorderType.Unknown;

        // true, если соседствующая ячейка по левому краю и по диагоналям (тп справа и вверху и снизу) - бордер, а соседние - не заняты //вид до поворотов так: * $ * (ci - это $)  $ $ * или * $ $
        if (ci.LeftUpCell.IsBorder && ci.RightDownCell.IsBorder && !ci.LeftCell.IsBusy && !ci.DownCell.IsBusy) 
        {
            bt = BorderType.DoubledDownLeft;

            return true;
        }

        // true, если соседствующая ячейка по правому краю и по диагоналям - бордер, а соседние - не заняты  // вид до поворотов так: *$$ * *$*
        if (ci.RightUpCell.IsBorder && ci.LeftDownCell.IsBorder && !ci.RightCell.IsBusy && !ci.DownCell.IsBusy)  
        {
            bt = BorderType.DoubledRightDown;

            return true;
        }

        // true, если соседствующая ячейка по верхнему краю и по диагоналям - бордер, а соседние - не заняты    // вид до поворотов так: $ * $ или * $ *
        if (ci.RightUpCell.IsBorder && ci.LeftDownCell.IsBorder && !ci.LeftCell.IsBusy && !ci.UpCell.IsBusy)
        {
            bt = BorderType.DoubledLeftUp;

            return true;
        }

        // true, если соседствующая ячейка по нижнему краю и по диагоналям - бордер, а соседние - не заняты    // вид до поворотов так: * * $ или $ * *
        if (ci.LeftUpCell.IsBorder && ci.RightDownCell.IsBorder && !ci.RightCell.IsBusy && !ci.UpCell.IsBusy)
        {
            bt = BorderType.DoubledUpRight;

            return true;
        }

        // true, если соседствующие ячейки по верхнему краю - бордер (ci - горизонтальная, если без поворотов) //вид до поворотов так: ***, $$$, ***
        if (ci.LeftUpCell.IsBorder && !ci.UpCell.IsBusy && ci.RightUpCell.IsBorder)
        {
            bt = BorderType.HorizontalUp;

            return true;
        }

        // true, если соседствующие ячейки по правому краю - бордер (ci - вертикальная, если без поворотов) //вид до поворотов так: **$, *$$, **$
        if (ci.RightUpCell.IsBorder && !ci.RightCell.IsBusy && ci.RightDownCell.IsBorder)
        {
            bt = BorderType.VerticalRight;

            return true;
        }

        // true, если соседствующие ячейки по нижнему краю - бордер (ci - горизонтальная, если без поворотов) //вид до поворотов так: ***, $$$, ***
        if (ci.LeftDownCell.IsBorder && !ci.DownCell.IsBusy && ci.RightDownCell.IsBorder)  
        {
            bt = BorderType.HorizontalDown;

            return true;
        }

        // true, если соседствующие ячейки по левому краю - бордер (ci - вертикальная, если без поворотов) //вид до поворотов так: $**, $$*, $**
        if (ci.LeftUpCell.IsBorder && !ci.LeftCell.IsBusy && ci.LeftDownCell.IsBorder)
        {
            bt = BorderType.VerticalLeft;

            return true;
        }

        // true, если левая клетка не занята и левая связанная с ней и нижняя соседняя - бордеры   // вид до поворотов так: ** *, $$$, **$
        if (!ci.LeftCell.IsBusy && !ci.UpCell.IsBusy && ci.RightUpCell.IsBorder)
        {
            bt = BorderType.HorizontalUp;

            return true;
        }

        // true, если правая клетка не занята и правая связанная с ней и нижняя соседняя - бордеры //вид до поворотов так: * **, $$$, $**
        if (!ci.RightCell.IsBusy && !ci.UpCell.IsBusy && ci.LeftUpCell.IsBorder)
        {
            bt = BorderType.HorizontalUp;

            return true;
        }

        // true, если левая клетка не занята и левая связанная с ней и верхняя соседняя - бордеры  // вид до поворотов так: $**, $$$, ** *
        if (!ci.LeftCell.IsBusy && !ci.DownCell.IsBusy && ci.RightDownCell.IsBorder)
        {
            bt = BorderType.HorizontalDown;

            return true;
        }

        // true, если правая клетка не занята и правая связанная с ней и верхняя соседняя - бордеры  // вид до поворотов так: **$, $$$, * **
        if (!ci.RightCell.IsBusy && !ci.DownCell.IsBusy && ci.LeftDownCell.IsBorder)
        {
            bt = BorderType.HorizontalDown;

            return true;
        }

        // true, если правая клетка не занята и правая связанная с ней и левая соседняя - бордеры   // вид до поворотов так: ** $, **$, ** *
        if (!ci.RightCell.IsBusy && !ci.UpCell.IsBusy && ci.RightDownCell.IsBorder)
        {
            bt = BorderType.VerticalRight;

            return true;
        }

        // true, если левая клетка не занята и левая связанная с ней и левая соседняя - бордеры  // вид до поворотов так: $** , $**, * **
        if (!ci.LeftCell.IsBusy && !ci.UpCell.IsBusy && ci.LeftDownCell.IsBorder)
        {
            bt = BorderType.VerticalLeft;

            return true;
        }

        // true, если левая клетка не занята и левая связанная с ней и правая соседняя - бордеры  // вид до поворотов так: * **, $**, $**
        if (!ci.LeftCell.IsBusy && !ci.DownCell.IsBusy && ci.LeftUpCell.IsBorder)
        {
            bt = BorderType.VerticalLeft;

            return true;
        }

        // true, если правая клетка не занята и правая связанная с ней и правая соседняя - бордеры  // вид до поворотов так: **$, **$, ** $
        if (!ci.RightCell.IsBusy && !ci.DownCell.IsBusy && ci.RightUpCell.IsBorder)
        {
            bt = BorderType.VerticalRight;

            return true;
        }

        return false;
    }
    #endregion


    #region закончили с клетками, для которых будем вращать вершины
    /// <summary>
    /// Empties both static lists. Nothing on CellInfo is reset here; CellInfo.ClearForBorder does
    /// that.
    /// </summary>
    private static void Clear()
    {
        innerCornerCellsInfosIndexes.Clear();
        bordersWichSizeIsOne.Clear();
    }
    #endregion


    #region определение всей группы для бордера
    /// <summary>
    /// Grows a straight run from ci in both directions and returns it keyed by the coordinate that
    /// changes along the run: x for horizontal, y for vertical. Keys are unique along one row or
    /// column, so each cell appears once, and sorting the keys gives the two ends. Any other type
    /// returns an empty dictionary, which the caller skips.
    /// </summary>
    private static Dictionary<int, CellInfo> GetPartOfBorder(BorderType bt, CellInfo ci, List<CellInfo> BorderCells)
    {
        Dictionary<int, CellInfo> res = new Dictionary<int, CellInfo>();

        if (bt == BorderType.HorizontalUp || bt == BorderType.HorizontalDown)
        {
            GetBorderCellsInfosFromLeftOf(bt, ci, res, BorderCells);
            GetBorderCellsInfosFromRightOf(bt, ci, res, BorderCells);
            // The walks never add the start cell itself, so it is added last. The key check covers
            // a walk that came back around to it.
            if (!res.ContainsKey(ci.x)) res.Add(ci.x, ci);
        }
        else if (bt == BorderType.VerticalLeft || bt == BorderType.VerticalRight)
        {
            GetBorderCellsInfosFromUpOf(bt, ci, res, BorderCells);
            GetBorderCellsInfosFromDownOf(bt, ci, res, BorderCells);
            if (!res.ContainsKey(ci.y)) res.Add(ci.y, ci);
        }
        
        return res;
    }

    /// <summary>
    /// Walks left from ci, adding border cells until the run ends. The run ends at a missing cell
    /// (null), at a cell whose outer side is itself a border cell (an inner corner), or at a cell
    /// that is not a border cell.
    /// </summary>
    private static void GetBorderCellsInfosFromLeftOf(BorderType bt, CellInfo ci, Dictionary<int, CellInfo> res, List<CellInfo> BorderCells)
    {
        CellInfo prevCell = ci;

        while (true)
        {
            prevCell = prevCell.LeftCell;

            if (prevCell == null) return;

            switch (bt)
            {
                case BorderType.HorizontalUp:
                    // The outer neighbour is a border cell, so the outline turns inward here. The
                    // last cell added to the run, the right neighbour of this one, is recorded as
                    // an inner corner.
                    if (prevCell.UpCell.IsBorder)
                    {
                        // запомним угловую, внутреннюю клетку, для неё будем двигать вершины, чтобы получить скругление
                        if (!innerCornerCellsInfosIndexes.Contains(prevCell.RightCell.OrderIndex)) innerCornerCellsInfosIndexes.Add(prevCell.RightCell.OrderIndex);
                        return;
                    }
                    else
                    {
                        // Marked before the IsBorder check, so even the non-border cell that ends
                        // the walk gets this mark.
                        prevCell.FreeToBorder = prevCell.UpCell;
                    }
                    break;
                case BorderType.HorizontalDown:
                    if (prevCell.DownCell.IsBorder)
                    {
                        // запомним угловую, внутреннюю клетку, для неё будем двигать вершины, чтобы получить скругление
                        if (!innerCornerCellsInfosIndexes.Contains(prevCell.RightCell.OrderIndex)) innerCornerCellsInfosIndexes.Add(prevCell.RightCell.OrderIndex);
                        return;
                    }
                    else
                    {
                        prevCell.FreeToBorder = prevCell.DownCell;
                    }
                    break;
                default:
                    break;
            }

            // The run ran out onto a non-border cell. Any inner-corner mark left on the last run
            // cell is dropped so that end is pushed outward instead.
            if (!prevCell.IsBorder)
            {
                // если достигли границы, а внутренняя угловая была записана, то удаляем её
                innerCornerCellsInfosIndexes.Remove(prevCell.RightCell.OrderIndex);
                return;
            }

            if (!res.ContainsKey(prevCell.x)) res.Add(prevCell.x, prevCell);
        }
    }

    /// <summary>
    /// Mirror of the left walk. Inner corners here are recorded on the left neighbour of the
    /// stopping cell, which is the last cell of the run.
    /// </summary>
    private static void GetBorderCellsInfosFromRightOf(BorderType bt, CellInfo ci, Dictionary<int, CellInfo> res, List<CellInfo> BorderCells)
    {
        CellInfo prevCell = ci;

        while (true)
        {
            prevCell = prevCell.RightCell;

            if (prevCell == null) return;

            switch (bt)
            {
                case BorderType.HorizontalUp:
                    if (prevCell.UpCell.IsBorder)
                    {
                        // запомним угловую, внутреннюю клетку, для неё будем двигать вершины, чтобы получить скругление
                        if (!innerCornerCellsInfosIndexes.Contains(prevCell.LeftCell.OrderIndex)) innerCornerCellsInfosIndexes.Add(prevCell.LeftCell.OrderIndex);
                        return;
                    }
                    else
                    {
                        prevCell.FreeToBorder = prevCell.UpCell;
                    }
                    break;
                case BorderType.HorizontalDown:
                    if (prevCell.DownCell.IsBorder)
                    {
                        // запомним угловую, внутреннюю клетку, для неё будем двигать вершины, чтобы получить скругление
                        if (!innerCornerCellsInfosIndexes.Contains(prevCell.LeftCell.OrderIndex)) innerCornerCellsInfosIndexes.Add(prevCell.LeftCell.OrderIndex);
                        return;
                    }
                    else
                    {
                        prevCell.FreeToBorder = prevCell.DownCell;
                    }
                    break;
                default:
                    break;
            }

            if (!prevCell.IsBorder)
            {
                // если достигли границы, а внутренняя угловая была записана, то удаляем её
                innerCornerCellsInfosIndexes.Remove(prevCell.LeftCell.OrderIndex);
                return;
            }

            if (!res.ContainsKey(prevCell.x)) res.Add(prevCell.x, prevCell);
        }
    }

    /// <summary>
    /// Vertical version of the walk. It moves up, keys cells by y, and records the cell below the
    /// stopping cell as an inner corner.
    /// </summary>
    private static void GetBorderCellsInfosFromUpOf(BorderType bt, CellInfo ci, Dictionary<int, CellInfo> res, List<CellInfo> BorderCells)
    {
        CellInfo prevCell = ci;

        while (true)
        {
            prevCell = prevCell.UpCell;

            if (prevCell == null) return;

            switch (bt)
            {
                case BorderType.VerticalLeft:
                    if (prevCell.LeftCell.IsBorder)
                    {
                        // запомним угловую, внутреннюю клетку, для неё будем двигать вершины, чтобы получить скругление
                        if (!innerCornerCellsInfosIndexes.Contains(prevCell.DownCell.OrderIndex)) innerCornerCellsInfosIndexes.Add(prevCell.DownCell.OrderIndex);
                        return;
                    }
                    else
                    {
                        prevCell.FreeToBorder = prevCell.LeftCell;
                    }
                    break;
                case BorderType.VerticalRight:
                    if (prevCell.RightCell.IsBorder)
                    {
                        // запомним угловую, внутреннюю клетку, для неё будем двигать вершины, чтобы получить скругление
                        if (!innerCornerCellsInfosIndexes.Contains(prevCell.DownCell.OrderIndex)) innerCornerCellsInfosIndexes.Add(prevCell.DownCell.OrderIndex);
                        return;
                    }
                    else
                    {
                        prevCell.FreeToBorder = prevCell.RightCell;
                    }
                    break;
                default:
                    break;
            }

            if (!prevCell.IsBorder)
            {
                // если достигли границы, а внутренняя угловая была записана, то удаляем её
                innerCornerCellsInfosIndexes.Remove(prevCell.DownCell.OrderIndex);
                return;
            }

            if (!res.ContainsKey(prevCell.y)) res.Add(prevCell.y, prevCell);
        }
    }

    /// <summary>
    /// Moves down; otherwise the same as the upward walk. The cell above the stopping cell is the
    /// inner-corner candidate.
    /// </summary>
    private static void GetBorderCellsInfosFromDownOf(BorderType bt, CellInfo ci, Dictionary<int, CellInfo> res, List<CellInfo> BorderCells)
    {
        CellInfo prevCell = ci;

        while (true)
        {
            prevCell = prevCell.DownCell;

            if (prevCell == null) return;

            switch (bt)
            {
                case BorderType.VerticalLeft:
                    if (prevCell.LeftCell.IsBorder)
                    {
                        // запомним угловую, внутреннюю клетку, для неё будем двигать вершины, чтобы получить скругление
                        if (!innerCornerCellsInfosIndexes.Contains(prevCell.UpCell.OrderIndex)) innerCornerCellsInfosIndexes.Add(prevCell.UpCell.OrderIndex);
                        return;
                    }
                    else
                    {
                        prevCell.FreeToBorder = prevCell.LeftCell;
                    }
                    break;
                case BorderType.VerticalRight:
                    if (prevCell.RightCell.IsBorder)
                    {
                        // запомним угловую, внутреннюю клетку, для неё будем двигать вершины, чтобы получить скругление
                        if (!innerCornerCellsInfosIndexes.Contains(prevCell.UpCell.OrderIndex)) innerCornerCellsInfosIndexes.Add(prevCell.UpCell.OrderIndex);
                        return;
                    }
                    else
                    {
                        prevCell.FreeToBorder = prevCell.RightCell;
                    }
                    break;
                default:
                    break;
            }

            if (!prevCell.IsBorder)
            {
                // если достигли границы, а внутренняя угловая была записана, то удаляем её
                innerCornerCellsInfosIndexes.Remove(prevCell.UpCell.OrderIndex);
                return;
            }

            if (!res.ContainsKey(prevCell.y)) res.Add(prevCell.y, prevCell);
        }
    }
    #endregion


    #region  определение всего бордера
    /// <summary>
    /// Returns the first cell in list order that has no FreeToBorder yet and has a free side,
    /// checked in the order up, down, left, right. bt is set to match that side. The chosen side is
    /// stored in FreeToBorder so the cell is not returned again. Returns null when no such cell is
    /// left, which ends the main loop.
    /// </summary>
    private static CellInfo GetNextBorderCell(List<CellInfo> borderCells, out BorderType bt)
    {
        bt = BorderType.Unknown;

        foreach (var ci in borderCells)
        {
            if (!ci.UpCell.IsBusy && ci.FreeToBorder == null)
            {
                // горизонатальной линией собираем (пополняем) группу ищем дальше влево и вправо
                bt = BorderType.HorizontalUp;
                ci.FreeToBorder = ci.UpCell;

                return ci;
            }
            
            if (!ci.DownCell.IsBusy && ci.FreeToBorder == null)
            { 
                // горизонатальной линией собираем (пополняем) группу ищем дальше влево и вправо
                bt = BorderType.HorizontalDown;
                ci.FreeToBorder = ci.DownCell;

                return ci;
            }

            if (!ci.LeftCell.IsBusy && ci.FreeToBorder == null)
            { 
                //вертикальной линией собираем (пополняем) группу ищем дальше вверх и вниз
                bt = BorderType.VerticalLeft;
                ci.FreeToBorder = ci.LeftCell;

                return ci;
            }

            if (!ci.RightCell.IsBusy && ci.FreeToBorder == null)
            {
                // вертикальной линией собираем (пополняем) группу ищем дальше вверх и вниз
                bt = BorderType.VerticalRight;
                ci.FreeToBorder = ci.RightCell;

                return ci;
            }
        }

        return null;
    }
    #endregion


    #region вершины для бордеров размер = 1
    /// <summary>
    /// прорисовка бордеров размером = 1, здесь мы не собираем группы для многочленных бордеров, а вращаем вершины, чтобы клетка стала круглой
    /// </summary>
    private static void GetMeshesForBordersWithSizeOfOne(List<BorderMesh> meshes)
    {
        BorderMesh bm;

        foreach (var item in bordersWichSizeIsOne)
        {
            bm = GetBorderWichSizeIsOne(item);

            if (bm == null) continue;

            meshes.Add(bm);
        }
    }

    /// <summary>
    /// Quad for one cell side. An Outer end sticks out past the cell edge by BorderWidth and an
    /// Inner end stops short of it by BorderWidth. For cell (3,5) HorizontalUp with both ends Outer
    /// the vertices are (2.9,0.05,6.1), (3,0.05,6), (4.1,0.05,6.1), (4,0.05,6); with both ends
    /// Inner the x values of slots 0 and 2 become 3.1 and 3.9. Returns null for any type other than
    /// the four straight ones.
    /// </summary>
    private static BorderMesh GetBorderWichSizeIsOne(BorderWichSizeIsOne brd)
    {
        BorderMesh res = new BorderMesh();
        res.type = brd.bType;
        res.size = 1;

        switch (brd.bType)
        {
            case BorderType.HorizontalUp:
                // left down
                res.vertices[0] = brd.firstPointCornerType == BorderWichSizeIsOne.CornerType.Outer ? new Vector3(brd.cellInfo.x - BorderWidth, 0.05f, brd.cellInfo.y + CellSize + BorderWidth) : new Vector3(brd.cellInfo.x + BorderWidth, 0.05f, brd.cellInfo.y + CellSize + BorderWidth);
                // left up
                res.vertices[1] = new Vector3(brd.cellInfo.x, 0.05f, brd.cellInfo.y + CellSize);
                // right down
                res.vertices[2] = brd.secondPointCornerType == BorderWichSizeIsOne.CornerType.Outer ? new Vector3(brd.cellInfo.x + CellSize + BorderWidth, 0.05f, brd.cellInfo.y + CellSize + BorderWidth) : new Vector3(brd.cellInfo.x + CellSize - BorderWidth, 0.05f, brd.cellInfo.y + CellSize + BorderWidth);
                // right up
                res.vertices[3] = new Vector3(brd.cellInfo.x + CellSize, 0.05f, brd.cellInfo.y + CellSize);

                return res;
            case BorderType.HorizontalDown:
                // left down
                res.vertices[0] = new Vector3(brd.cellInfo.x, 0.05f, brd.cellInfo.y);
                // left up
                res.vertices[1] = brd.firstPointCornerType == BorderWichSizeIsOne.CornerType.Outer ? new Vector3(brd.cellInfo.x - BorderWidth, 0.05f, brd.cellInfo.y - BorderWidth) : new Vector3(brd.cellInfo.x + BorderWidth, 0.05f, brd.cellInfo.y - BorderWidth);
                // right down
                res.vertices[2] = new Vector3(brd.cellInfo.x + CellSize, 0.05f, brd.cellInfo.y);
                // right up
                res.vertices[3] = brd.secondPointCornerType == BorderWichSizeIsOne.CornerType.Outer ? new Vector3(brd.cellInfo.x + CellSize + BorderWidth, 0.05f, brd.cellInfo.y - BorderWidth) : new Vector3(brd.cellInfo.x + CellSize - BorderWidth, 0.05f, brd.cellInfo.y - BorderWidth);

                return res;
            // firstPoint is the low-y end and secondPoint the high-y end. The outer pair goes into
            // slots 0 and 1.
            case BorderType.VerticalLeft:
                // left down
                res.vertices[0] = brd.secondPointCornerType == BorderWichSizeIsOne.CornerType.Outer ? new Vector3(brd.cellInfo.x - BorderWidth, 0.05f, brd.cellInfo.y + CellSize + BorderWidth) : new Vector3(brd.cellInfo.x - BorderWidth, 0.05f, brd.cellInfo.y + CellSize - BorderWidth);
                // left up
                res.vertices[1] = brd.firstPointCornerType == BorderWichSizeIsOne.CornerType.Outer ? new Vector3(brd.cellInfo.x - BorderWidth, 0.05f, brd.cellInfo.y - BorderWidth) : new Vector3(brd.cellInfo.x - BorderWidth, 0.05f, brd.cellInfo.y + BorderWidth);
                // right down
                res.vertices[2] = new Vector3(brd.cellInfo.x, 0.05f, brd.cellInfo.y + CellSize);
                // right up
                res.vertices[3] = new Vector3(brd.cellInfo.x, 0.05f, brd.cellInfo.y);

                return res;
            // Same corners as VerticalLeft, shifted to x + CellSize + BorderWidth, but the outer
            // pair goes into slots 2 and 3 and the cell-edge pair into 0 and 1. Keep this slot
            // order when editing.
            case BorderType.VerticalRight:
                // left down
                res.vertices[2] = brd.secondPointCornerType == BorderWichSizeIsOne.CornerType.Outer ? new Vector3(brd.cellInfo.x + CellSize + BorderWidth, 0.05f, brd.cellInfo.y + CellSize + BorderWidth) : new Vector3(brd.cellInfo.x + CellSize + BorderWidth, 0.05f, brd.cellInfo.y + CellSize - BorderWidth);
                // left up
                res.vertices[3] = brd.firstPointCornerType == BorderWichSizeIsOne.CornerType.Outer ? new Vector3(brd.cellInfo.x + CellSize + BorderWidth, 0.05f, brd.cellInfo.y - BorderWidth) : new Vector3(brd.cellInfo.x + CellSize + BorderWidth, 0.05f, brd.cellInfo.y + BorderWidth);
                // right down
                res.vertices[0] = new Vector3(brd.cellInfo.x + CellSize, 0.05f, brd.cellInfo.y + CellSize);
                // right up
                res.vertices[1] = new Vector3(brd.cellInfo.x + CellSize, 0.05f, brd.cellInfo.y);

                return res;
            default:
                break;
        }

        return null;
    }
    #endregion


    #region вершины для многочленных бордеров
    /// <summary>
    /// Расчёт вершин для группы бордеров
    /// </summary>
    private static BorderMesh GetPartOfBorderMesh(BorderType bt, Dictionary<int, CellInfo> partOfBorder)
    {
        // Guards against keys[0] throwing on an empty run.
        if (partOfBorder.Count == 0) return null;

        List<int> keys = partOfBorder.Keys.ToList();
        // Dictionary order is not defined, so the keys are sorted to find the two ends.
        keys.Sort();

        CellInfo firstBorderCell = partOfBorder[keys[0]];
        CellInfo lastBorderCell = partOfBorder[keys[keys.Count - 1]];
        BorderMesh res = new BorderMesh();
        res.type = bt;
        res.size = partOfBorder.Count;

        switch (bt)
        {
            case BorderType.HorizontalUp:
                //LD
                res.vertices[0] = innerCornerCellsInfosIndexes.Contains(firstBorderCell.OrderIndex) ? new Vector3(firstBorderCell.x + BorderWidth, 0.05f, firstBorderCell.y + CellSize + BorderWidth) : new Vector3(firstBorderCell.x - BorderWidth, 0.05f, firstBorderCell.y + CellSize + BorderWidth);
                //LU
                res.vertices[1] = new Vector3(firstBorderCell.x, 0.05f, firstBorderCell.y + CellSize);
                //RD
                res.vertices[2] = innerCornerCellsInfosIndexes.Contains(lastBorderCell.OrderIndex) ? new Vector3(lastBorderCell.x + CellSize - BorderWidth, 0.05f, lastBorderCell.y + CellSize + BorderWidth) : new Vector3(lastBorderCell.x + CellSize + BorderWidth, 0.05f, lastBorderCell.y + CellSize + BorderWidth);
                //RU
                res.vertices[3] = new Vector3(lastBorderCell.x + CellSize, 0.05f, lastBorderCell.y + CellSize);

                return res;
            case BorderType.HorizontalDown:
                //LD
                res.vertices[0] = new Vector3(firstBorderCell.x, 0.05f, firstBorderCell.y);
                //LU 
                res.vertices[1] = innerCornerCellsInfosIndexes.Contains(firstBorderCell.OrderIndex) ? new Vector3(firstBorderCell.x + BorderWidth, 0.05f, firstBorderCell.y - BorderWidth) : new Vector3(firstBorderCell.x - BorderWidth, 0.05f, firstBorderCell.y - BorderWidth);
                //RD
                res.vertices[2] = new Vector3(lastBorderCell.x + CellSize, 0.05f, lastBorderCell.y);
                //RU
                res.vertices[3] = innerCornerCellsInfosIndexes.Contains(lastBorderCell.OrderIndex) ? new Vector3(lastBorderCell.x + CellSize - BorderWidth, 0.05f, lastBorderCell.y - BorderWidth) : new Vector3(lastBorderCell.x + CellSize + BorderWidth, 0.05f, lastBorderCell.y - BorderWidth);

                return res;
            // For vertical runs the first cell has the smallest y, at the low-z end. A run at x =
            // 7 over y = 2..4 with no inner corners gives (6.9,0.05,5.1), (6.9,0.05,1.9),
            // (7,0.05,5), (7,0.05,2).
            case BorderType.VerticalLeft:
                //LD
                res.vertices[0] = innerCornerCellsInfosIndexes.Contains(lastBorderCell.OrderIndex) ? new Vector3(lastBorderCell.x - BorderWidth, 0.05f, lastBorderCell.y + CellSize - BorderWidth) : new Vector3(lastBorderCell.x - BorderWidth, 0.05f, lastBorderCell.y + CellSize + BorderWidth);
                //LU
                res.vertices[1] = innerCornerCellsInfosIndexes.Contains(firstBorderCell.OrderIndex) ? new Vector3(firstBorderCell.x - BorderWidth, 0.05f, firstBorderCell.y + BorderWidth) : new Vector3(firstBorderCell.x - BorderWidth, 0.05f, firstBorderCell.y - BorderWidth);
                //RD
                res.vertices[2] = new Vector3(lastBorderCell.x, 0.05f, lastBorderCell.y + CellSize);
                //RU
                res.vertices[3] = new Vector3(firstBorderCell.x, 0.05f, firstBorderCell.y);

                return res;
            // Slot order is mirrored from VerticalLeft, with the outer pair in 2 and 3, to match
            // the single-cell VerticalRight quad.
            case BorderType.VerticalRight:
                //LD
                res.vertices[2] = innerCornerCellsInfosIndexes.Contains(lastBorderCell.OrderIndex) ? new Vector3(lastBorderCell.x + CellSize + BorderWidth, 0.05f, lastBorderCell.y + CellSize - BorderWidth) : new Vector3(lastBorderCell.x + CellSize + BorderWidth, 0.05f, lastBorderCell.y + CellSize + BorderWidth);
                //LU
                res.vertices[3] = innerCornerCellsInfosIndexes.Contains(firstBorderCell.OrderIndex) ? new Vector3(firstBorderCell.x + CellSize + BorderWidth, 0.05f, firstBorderCell.y + BorderWidth) : new Vector3(firstBorderCell.x + CellSize + BorderWidth, 0.05f, firstBorderCell.y - BorderWidth);
                //RD
                res.vertices[0] = new Vector3(lastBorderCell.x + CellSize, 0.05f, lastBorderCell.y + CellSize);
                //RU
                res.vertices[1] = new Vector3(firstBorderCell.x + CellSize, 0.05f, firstBorderCell.y);

                return res;
            default:
                break;
        }

        return null;
    }
    #endregion


    #region Определение одиночных бордеров по направлению движения
    /// <summary>
    /// Возвращает одиночный бордер
    /// </summary>
    /// <param name="ci"></param>
    /// <param name="borderType"></param>
    /// <param name="moveDirection"></param>
    /// <returns></returns>
    private static BorderWichSizeIsOne IsItBorderWichSizeIsOne(CellInfo ci, BorderType borderType, MoveDirection moveDirection)
    {
        switch (moveDirection)
        {
            case MoveDirection.Up:
                if (borderType == BorderType.VerticalLeft) return ControlHorizontalUpBorderWichSizeIsOne_VerticalLeftBrdType_UpMoveDir(ci);
                else return ControlHorizontalUpBorderWichSizeIsOne_VerticalRightBrdType_UpMoveDir(ci);
            case MoveDirection.Down:
                if (borderType == BorderType.VerticalLeft) return ControlHorizontalDwonBorderWichSizeIsOne_VerticalLeftBrdType_DownMoveDir(ci);
                else return ControlHorizontalDwonBorderWichSizeIsOne_VerticalRightBrdType_DownMoveDir(ci);
            case MoveDirection.Left:
                if (borderType == BorderType.HorizontalUp) return ControlVerticalLeftBorderWichSizeIsOne_HorizontalUpBrdType_LeftMoveDir(ci);
                else return ControlVerticalLeftBorderWichSizeIsOne_HorizontalDownBrdType_LeftMoveDir(ci);
            case MoveDirection.Right:
                if (borderType == BorderType.HorizontalUp) return ControlVerticalRightBorderWichSizeIsOne_HorizontalUpBrdType_RightMoveDir(ci);
                else return ControlVerticalRightBorderWichSizeIsOne_HorizontalDownBrdType_RightMoveDir(ci);
            default:
                break;
        }

        return null;
    }

    /// <summary>
    /// Records a HorizontalUp side for ci when its up-right diagonal is a border cell; otherwise
    /// nothing is stored and null is returned. Its right end is always Inner; its left end is Inner
    /// only when the up-left diagonal is also a border cell. Setting FreeToBorder keeps
    /// GetNextBorderCell from starting a strip at this cell.
    /// </summary>
    private static BorderWichSizeIsOne ControlHorizontalUpBorderWichSizeIsOne_VerticalLeftBrdType_UpMoveDir(CellInfo ci)
    {
        if (!ci.RightUpCell.IsBorder) return null;

        BorderWichSizeIsOne storageObject = new BorderWichSizeIsOne();
        storageObject.cellInfo = ci;
        ci.FreeToBorder = ci.UpCell;
        storageObject.bType = BorderType.HorizontalUp;

        if (ci.LeftUpCell.IsBorder) storageObject.firstPointCornerType = BorderWichSizeIsOne.CornerType.Inner;
        else storageObject.firstPointCornerType = BorderWichSizeIsOne.CornerType.Outer;

        storageObject.secondPointCornerType = BorderWichSizeIsOne.CornerType.Inner;

        bordersWichSizeIsOne.Add(storageObject);

        return storageObject;
    }

    /// <summary>
    /// Mirror of the method above: requires the up-left diagonal, fixes the left end as Inner, and
    /// takes the right end from the up-right diagonal.
    /// </summary>
    private static BorderWichSizeIsOne ControlHorizontalUpBorderWichSizeIsOne_VerticalRightBrdType_UpMoveDir(CellInfo ci)
    {
        if (!ci.LeftUpCell.IsBorder) return null;

        BorderWichSizeIsOne storageObject = new BorderWichSizeIsOne();
        storageObject.cellInfo = ci;
        ci.FreeToBorder = ci.UpCell;
        storageObject.bType = BorderType.HorizontalUp;

        storageObject.firstPointCornerType = BorderWichSizeIsOne.CornerType.Inner;

        if (ci.RightUpCell.IsBorder) storageObject.secondPointCornerType = BorderWichSizeIsOne.CornerType.Inner;
        else storageObject.secondPointCornerType = BorderWichSizeIsOne.CornerType.Outer;

        bordersWichSizeIsOne.Add(storageObject);

        return storageObject;
    }

    /// <summary>
    /// Same rule as the HorizontalUp recorder, using the down diagonals and marking the lower side.
    /// </summary>
    private static BorderWichSizeIsOne ControlHorizontalDwonBorderWichSizeIsOne_VerticalLeftBrdType_DownMoveDir(CellInfo ci)
    {
        if (!ci.RightDownCell.IsBorder) return null;

        BorderWichSizeIsOne storageObject = new BorderWichSizeIsOne();
        storageObject.cellInfo = ci;
        ci.FreeToBorder = ci.DownCell;
        storageObject.bType = BorderType.HorizontalDown;

        if (ci.LeftDownCell.IsBorder) storageObject.firstPointCornerType = BorderWichSizeIsOne.CornerType.Inner;
        else storageObject.firstPointCornerType = BorderWichSizeIsOne.CornerType.Outer;

        storageObject.secondPointCornerType = BorderWichSizeIsOne.CornerType.Inner;

        bordersWichSizeIsOne.Add(storageObject);

        return storageObject;
    }

    /// <summary>
    /// Mirror: requires the down-left diagonal; the right end is Inner only when the down-right
    /// diagonal is a border cell.
    /// </summary>
    private static BorderWichSizeIsOne ControlHorizontalDwonBorderWichSizeIsOne_VerticalRightBrdType_DownMoveDir(CellInfo ci)
    {
        if (!ci.LeftDownCell.IsBorder) return null;

        BorderWichSizeIsOne storageObject = new BorderWichSizeIsOne();
        storageObject.cellInfo = ci;
        ci.FreeToBorder = ci.DownCell;
        storageObject.bType = BorderType.HorizontalDown;

        storageObject.firstPointCornerType = BorderWichSizeIsOne.CornerType.Inner;

        if (ci.RightDownCell.IsBorder) storageObject.secondPointCornerType = BorderWichSizeIsOne.CornerType.Inner;
        else storageObject.secondPointCornerType = BorderWichSizeIsOne.CornerType.Outer;

        bordersWichSizeIsOne.Add(storageObject);

        return storageObject;
    }

    /// <summary>
    /// Records a VerticalLeft side when the down-left diagonal is a border cell. The low-y end
    /// (first) is always Inner; the high-y end follows the up-left diagonal.
    /// </summary>
    private static BorderWichSizeIsOne ControlVerticalLeftBorderWichSizeIsOne_HorizontalUpBrdType_LeftMoveDir(CellInfo ci)
    {
        if (!ci.LeftDownCell.IsBorder) return null;

        BorderWichSizeIsOne storageObject = new BorderWichSizeIsOne();
        storageObject.cellInfo = ci;
        ci.FreeToBorder = ci.LeftCell;
        storageObject.bType = BorderType.VerticalLeft;

        storageObject.firstPointCornerType = BorderWichSizeIsOne.CornerType.Inner;

        if (ci.LeftUpCell.IsBorder) storageObject.secondPointCornerType = BorderWichSizeIsOne.CornerType.Inner;
        else storageObject.secondPointCornerType = BorderWichSizeIsOne.CornerType.Outer;

        bordersWichSizeIsOne.Add(storageObject);

        return storageObject;
    }

    /// <summary>
    /// Requires the up-left diagonal. The high-y end (second) is always Inner; the low-y end
    /// follows the down-left diagonal.
    /// </summary>
    private static BorderWichSizeIsOne ControlVerticalLeftBorderWichSizeIsOne_HorizontalDownBrdType_LeftMoveDir(CellInfo ci)
    {
        if (!ci.LeftUpCell.IsBorder) return null;

        BorderWichSizeIsOne storageObject = new BorderWichSizeIsOne();
        storageObject.cellInfo = ci;
        ci.FreeToBorder = ci.LeftCell;
        storageObject.bType = BorderType.VerticalLeft;

        storageObject.secondPointCornerType = BorderWichSizeIsOne.CornerType.Inner;

        if (ci.LeftDownCell.IsBorder) storageObject.firstPointCornerType = BorderWichSizeIsOne.CornerType.Inner;
        else storageObject.firstPointCornerType = BorderWichSizeIsOne.CornerType.Outer;

        bordersWichSizeIsOne.Add(storageObject);

        return storageObject;
    }

    /// <summary>
    /// Right-side version: requires the down-right diagonal, fixes the low-y end as Inner, and
    /// takes the high-y end from the up-right diagonal.
    /// </summary>
    private static BorderWichSizeIsOne ControlVerticalRightBorderWichSizeIsOne_HorizontalUpBrdType_RightMoveDir(CellInfo ci)
    {
        if (!ci.RightDownCell.IsBorder) return null;

        BorderWichSizeIsOne storageObject = new BorderWichSizeIsOne();
        storageObject.cellInfo = ci;
        ci.FreeToBorder = ci.RightCell;
        storageObject.bType = BorderType.VerticalRight;

        storageObject.firstPointCornerType = BorderWichSizeIsOne.CornerType.Inner;

        if (ci.RightUpCell.IsBorder) storageObject.secondPointCornerType = BorderWichSizeIsOne.CornerType.Inner;
        else storageObject.secondPointCornerType = BorderWichSizeIsOne.CornerType.Outer;

        bordersWichSizeIsOne.Add(storageObject);

        return storageObject;
    }

    /// <summary>
    /// Requires the up-right diagonal, fixes the high-y end as Inner, and takes the low-y end from
    /// the down-right diagonal.
    /// </summary>
    private static BorderWichSizeIsOne ControlVerticalRightBorderWichSizeIsOne_HorizontalDownBrdType_RightMoveDir(CellInfo ci)
    {
        if (!ci.RightUpCell.IsBorder) return null;

        BorderWichSizeIsOne storageObject = new BorderWichSizeIsOne();
        storageObject.cellInfo = ci;
        ci.FreeToBorder = ci.RightCell;
        storageObject.bType = BorderType.VerticalRight;

        storageObject.secondPointCornerType = BorderWichSizeIsOne.CornerType.Inner;

        if (ci.RightDownCell.IsBorder) storageObject.firstPointCornerType = BorderWichSizeIsOne.CornerType.Inner;
        else storageObject.firstPointCornerType = BorderWichSizeIsOne.CornerType.Outer;

        bordersWichSizeIsOne.Add(storageObject);

        return storageObject;
    }

    /// <summary>
    /// Maps a classified lone cell to one or two side records. Straight types return true whether
    /// or not a record was stored. Doubled types count both attempts, so they always return true
    /// too. Only Unknown returns false.
    /// </summary>
    private static bool ControlBorderWichSizeIsOne(CellInfo ci, BorderType borderType)
    {
        int successEvent = 0;

        switch (borderType)
        {
            // для случая линия вправо/влево двигаем по вертикальному хаду вверх+-, вниз+-
            case BorderType.HorizontalUp: 
                // The left neighbour decides which diagonal the recorder checks, and so which end
                // is fixed as Inner.
                if (ci.LeftCell.IsBorder) { IsItBorderWichSizeIsOne(ci, BorderType.VerticalRight, MoveDirection.Up); return true; }
                else { IsItBorderWichSizeIsOne(ci, BorderType.VerticalLeft, MoveDirection.Up); return true; }
            // для случая линия вправо/влево двигаем по вертикальному ходу вверх+-, вниз+-
            case BorderType.HorizontalDown:
                if (ci.LeftCell.IsBorder) { IsItBorderWichSizeIsOne(ci, BorderType.VerticalRight, MoveDirection.Down); return true; }
                else { IsItBorderWichSizeIsOne(ci, BorderType.VerticalLeft, MoveDirection.Down); return true; }
            // для случая вертикальная линия вверх/вниз двигаем по горизонтальному ходу Left+-, Right+-
            case BorderType.VerticalLeft:
                if (ci.UpCell.IsBorder) { IsItBorderWichSizeIsOne(ci, BorderType.HorizontalDown, MoveDirection.Left); return true; }
                else { IsItBorderWichSizeIsOne(ci, BorderType.HorizontalUp, MoveDirection.Left); return true; }
            // для случая вертикальная линия вверх/вниз двигаем по горизонтальному ходу Left+-, Right+-
            case BorderType.VerticalRight:
                if (ci.UpCell.IsBorder) { IsItBorderWichSizeIsOne(ci, BorderType.HorizontalDown, MoveDirection.Right); return true; }
                else { IsItBorderWichSizeIsOne(ci, BorderType.HorizontalUp, MoveDirection.Right); return true; }
            // для двойного бордера - правый верхний угол
            case BorderType.DoubledUpRight:
                // Doubled types record two sides for one cell. Both records point at the same
                // cell, and the second call's FreeToBorder overwrites the first.
                if (ci.LeftCell.IsBorder) { IsItBorderWichSizeIsOne(ci, BorderType.VerticalRight, MoveDirection.Up); successEvent++; }
                else { IsItBorderWichSizeIsOne(ci, BorderType.VerticalLeft, MoveDirection.Up); successEvent++; }

                if (ci.UpCell.IsBorder) { IsItBorderWichSizeIsOne(ci, BorderType.HorizontalDown, MoveDirection.Right); successEvent++; }
                else { IsItBorderWichSizeIsOne(ci, BorderType.HorizontalUp, MoveDirection.Right); successEvent++; }

                return successEvent == 2 ? true : false;
            case BorderType.DoubledLeftUp:
                if (ci.UpCell.IsBorder) { IsItBorderWichSizeIsOne(ci, BorderType.HorizontalDown, MoveDirection.Left); successEvent++; }
                else { IsItBorderWichSizeIsOne(ci, BorderType.HorizontalUp, MoveDirection.Left); successEvent++; }

                if (ci.LeftCell.IsBorder) { IsItBorderWichSizeIsOne(ci, BorderType.VerticalRight, MoveDirection.Up); successEvent++; }
                else { IsItBorderWichSizeIsOne(ci, BorderType.VerticalLeft, MoveDirection.Up); successEvent++; }

                return successEvent == 2 ? true : false;
            case BorderType.DoubledRightDown:
                if (ci.UpCell.IsBorder) { IsItBorderWichSizeIsOne(ci, BorderType.HorizontalDown, MoveDirection.Right); successEvent++; }
                else { IsItBorderWichSizeIsOne(ci, BorderType.HorizontalUp, MoveDirection.Right); successEvent++; }

                if (ci.LeftCell.IsBorder) { IsItBorderWichSizeIsOne(ci, BorderType.VerticalRight, MoveDirection.Down); successEvent++; }
                else { IsItBorderWichSizeIsOne(ci, BorderType.VerticalLeft, MoveDirection.Down); successEvent++; }

                return successEvent == 2 ? true : false;
            case BorderType.DoubledDownLeft:
                if (ci.UpCell.IsBorder) { IsItBorderWichSizeIsOne(ci, BorderType.HorizontalDown, MoveDirection.Left); successEvent++; }
                else { IsItBorderWichSizeIsOne(ci, BorderType.HorizontalUp, MoveDirection.Left); successEvent++; }

                if (ci.LeftCell.IsBorder) { IsItBorderWichSizeIsOne(ci, BorderType.VerticalRight, MoveDirection.Down); successEvent++; }
                else { IsItBorderWichSizeIsOne(ci, BorderType.VerticalLeft, MoveDirection.Down); successEvent++; }

                return successEvent == 2 ? true : false;
            default:
                return false;
        }
    }

    /// <summary>
    /// Pending single-cell side: the cell, the side, and whether each end is pulled in or pushed
    /// out. Both ends default to Outer.
    /// </summary>
    private class BorderWichSizeIsOne
    {
        public CellInfo cellInfo;
        public CornerType firstPointCornerType = CornerType.Outer;
        public CornerType secondPointCornerType = CornerType.Outer;
        public BorderType bType = BorderType.Unknown;

        public enum CornerType
        {
            Inner,
            Outer
        }
    }

    private enum MoveDirection
    {
        Up,
        Down,
        Left,
        Right
    }
    #endregion
}
