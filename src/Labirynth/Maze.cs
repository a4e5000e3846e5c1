/*
 * Builds a rectangular maze by carving passages with a randomized depth-first walk, and finds a
 * shortest route through the last maze built. GenerateMaze resets the grid and a union-find forest
 * in _mazeBase. AnalyzeCell then walks from a random cell and opens a wall only when the two cells
 * still lie in different sets, so every cell ends up connected with no loops. Each cell of the
 * byte grid holds two passage bits: N opens toward y-1 and W toward x-1. Openings to the east or
 * south are read from the neighbour's W or N bit. Solve reads _mazeData, so GenerateMaze must run
 * first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Labirynth
{
  public class Maze
  {
    private int _mazeSizeX;
    private int _mazeSizeY;
    private int _smooth;
    /// <summary>
    /// Union-find parent array indexed by GetCellIndex. A value of -1 marks a set root; any other
    /// value is the index of the parent cell.
    /// </summary>
    private int[] _mazeBase;
    /// <summary>
    /// Holds the Direction bits of each cell; 0 means the cell is closed on its north and west
    /// sides.
    /// </summary>
    private byte[,] _mazeData;
    /// <summary>
    /// Holds copies of cells the walk has left, so it can back up when a cell has no untried
    /// directions.
    /// </summary>
    private Stack _stack;
    private System.Random _rand;

    /// <summary>
    /// Bit values stored in _mazeData. Two are enough because each wall between two cells is
    /// recorded in exactly one of them.
    /// </summary>
    public enum Direction
    {
      N = 1,
      W = 2,
    }
	
    /// <summary>
    /// Returns the grid from the most recent GenerateMaze call, or null before any call.
    /// </summary>
    public byte[,] GetLastMaze()
    {
      return _mazeData;
    }

    /// <summary>
    /// sizeX and sizeY must be at least 1, because the start cell is chosen with a modulo by each.
    /// smooth is compared with a value in 0..31 on each draw: 0 never repeats the previous
    /// direction on purpose, and 32 or more always does when that direction is still untried. All
    /// earlier maze state is replaced.
    /// </summary>
    public byte[,] GenerateMaze(int sizeX, int sizeY, int smooth)
    {
      _mazeSizeX = sizeX;
      _mazeSizeY = sizeY;
      _smooth = smooth;
      _mazeBase = new int[_mazeSizeX * _mazeSizeY];
      _mazeData = new byte[_mazeSizeX,_mazeSizeY];
      _stack = new Stack();
      // The generator is seeded from Unity's random state, so each call gives a new maze unless
      // that state is seeded the same way.
      _rand = new System.Random(Random.Range(0, int.MaxValue));

      for(int x=0; x<_mazeSizeX; x++) 
      {
        for(int y=0; y<_mazeSizeY; y++)
        {
          _mazeBase[GetCellIndex(x,y)] = -1;
          _mazeData[x,y] = 0;
        }
      }

      // The walk starts at a random cell with no directions tried yet.
      MazeState state = new MazeState(_rand.Next()%_mazeSizeX, _rand.Next()%_mazeSizeY, 0);

      AnalyzeCell(state, _rand);

      return _mazeData;
    }
    

    /// <summary>
    /// Runs the walk until nothing is left to back up to. s.dir is a mask of the four directions
    /// (1, 2, 4, 8) already tried from the current cell, and 15 means all are used up. The start
    /// state is never pushed. Once it and every saved state are exhausted, Pop returns null and the
    /// loop ends.
    /// </summary>
    private void AnalyzeCell(MazeState s, System.Random r)
    {
      bool stop = false, brandom;
      int index, dirindex, merge_dir_rand = 0, merge_dir_sm = 0;

      while(true) 
      {
        // Dead end: pop saved cells until one still has an untried direction.
        if(s.dir == 15) 
        {
          for(; s.dir == 15;)
          {
            s = (MazeState)_stack.Pop();
            if(s == null)
            {
              stop = true;
              break;
            }
          }
          if(stop) 
            break;
        } 
        else
        {
          // Draws directions until one not yet in s.dir appears. merge_dir_sm is the previous
          // draw, which survives across iterations and cells. With chance _smooth/32 the walk
          // reuses it if it is untried here, which gives straighter corridors; for example,
          // _smooth 16 keeps the heading about half the time.
          do
          {
            merge_dir_sm = merge_dir_rand;
            merge_dir_rand = (int)Math.Pow(2, r.Next()%4);
            if(r.Next()%32<_smooth && (s.dir&merge_dir_sm) == 0) 
              merge_dir_rand = merge_dir_sm;
            brandom = (s.dir & merge_dir_rand) != 0;
          } while(brandom && s.dir!=15);

          // The direction is marked as tried even if the move below fails (grid edge or same set),
          // so it is not drawn again for this cell.
          s.dir |= merge_dir_rand;
          // The tests below use the numbers 1, 2, 4, 8 for left, right, up and down. They are
          // separate from the N and W passage bits.
          index = GetCellIndex(s.x, s.y);

          // merge left
          if(merge_dir_rand == 1 && s.x > 0) 
          {
            dirindex = GetCellIndex(s.x-1, s.y);
            // Cells are joined only when they are in different sets; opening a wall inside one set
            // would create a loop.
            if(GetBaseCell(index) != GetBaseCell(dirindex)) 
            {
              // Opens the wall, saves a copy of the current cell with its updated mask, and
              // continues from the neighbour with a fresh mask.
              MergeCells(index, dirindex);
              _mazeData[s.x, s.y] |= (byte)Direction.W;
              _stack.Push(new MazeState(s));
              s.x--;
              s.dir=0;
            }
          }
          //merge right
          if(merge_dir_rand == 2 && s.x < _mazeSizeX-1) 
          {
            dirindex = GetCellIndex(s.x+1, s.y);
            if(GetBaseCell(index) != GetBaseCell(dirindex)) 
            {
              MergeCells(index, dirindex);
              // The wall between x and x+1 is stored as the W bit of the right-hand cell.
              _mazeData[s.x+1,s.y] |= (byte)Direction.W;
              _stack.Push(new MazeState(s));
              s.x++;
              s.dir=0;
            }
          }

          // merge top
          if(merge_dir_rand == 4 && s.y > 0) 
          {
            dirindex = GetCellIndex(s.x, s.y-1);
            if(GetBaseCell(index) != GetBaseCell(dirindex)) 
            {
              MergeCells(index, dirindex);
              _mazeData[s.x, s.y] |= (byte)Direction.N;
              _stack.Push(new MazeState(s));
              s.y--;
              s.dir=0;
            }
          }
          // merge bottom
          if(merge_dir_rand == 8 && s.y < _mazeSizeY - 1) 
          {
            dirindex = GetCellIndex(s.x, s.y+1);
            if(GetBaseCell(index) != GetBaseCell(dirindex)) 
            {
              MergeCells(index, dirindex);
              // The wall between y and y+1 is stored as the N bit of the lower cell.
              _mazeData[s.x, s.y+1] |= (byte)Direction.N;
              _stack.Push(new MazeState(s));
              s.y++;
              s.dir=0;
            }
          }
        }
      }
    }

    /// <summary>
    /// Runs a breadth-first search from the source, then walks back from the destination through
    /// cells whose distance drops by one at each step. The returned list runs from destination to
    /// source, both included. It is null when no maze exists or no path is found. Coordinates must
    /// lie inside the grid.
    /// </summary>
    public List<MazeCellPosition> Solve(int xSource, int ySource, int xDest, int yDest)
    {
      // Distance from the source in steps; -1 marks a cell not reached yet.
      int[,] mazeDist = new int[_mazeSizeX,_mazeSizeY];
      bool validpath = false;

      // set the starting solution steplist -> only one step at (xsource|ysource)
      MazeCellPosition mcp = new MazeCellPosition(xSource, ySource);
      List<MazeCellPosition> steps = new List<MazeCellPosition>{mcp};

      // Initialize maze distance array
      int d = 0;
      for(int x=0; x<_mazeSizeX; x++) 
        for(int y=0; y<_mazeSizeY; y++)
          mazeDist[x,y] = -1;

      // if there is no maze yet, exit
      if(_mazeData == null) 
        return null;

      // mark the starting step as the starting point of the steplist (distance 0 steps away from the start)
      mazeDist[xSource,ySource] = d;

      // source and destination are the same cell
      if(xSource == xDest && ySource == yDest)
        return steps;

      // next distance from start
      while(!validpath && steps.Count > 0) 
      {
        // d is the distance given to every cell found in this pass.
        d++;
        List<MazeCellPosition> newsteps = new List<MazeCellPosition>();
        // A neighbour is entered only if it is unvisited and the shared wall is open. North and
        // west use this cell's bits; south and east use the neighbour's bits.
        foreach(MazeCellPosition spos in steps) 
        {
          // north
          if(spos.y > 0 && mazeDist[spos.x,spos.y-1] == -1 && (_mazeData[spos.x, spos.y] & (int)Direction.N) != 0) 
          {
            mazeDist[spos.x,spos.y-1] = d;
            MazeCellPosition newpos = new MazeCellPosition(spos.x,spos.y-1);
            newsteps.Add(newpos);
            if(newpos.x == xDest && newpos.y == yDest) 
                validpath = true;
          }
          // west
          if(spos.x > 0 && mazeDist[spos.x-1, spos.y] == -1 && (_mazeData[spos.x, spos.y] & (int)Direction.W) != 0) 
          {
            mazeDist[spos.x-1,spos.y] = d;
            MazeCellPosition newpos = new MazeCellPosition(spos.x-1, spos.y);
            newsteps.Add(newpos);
            if(newpos.x == xDest && newpos.y == yDest) 
                validpath = true;
          }
          // south
          if(spos.y < _mazeSizeY-1 && mazeDist[spos.x,spos.y+1] == -1 && (_mazeData[spos.x,spos.y+1] & (int)Direction.N) != 0) 
          {
            mazeDist[spos.x,spos.y+1] = d;
            MazeCellPosition newpos = new MazeCellPosition(spos.x,spos.y+1);
            newsteps.Add(newpos);
            if(newpos.x == xDest && newpos.y == yDest) 
                validpath = true;
          }
          // east
          if(spos.x < _mazeSizeX-1 && mazeDist[spos.x+1,spos.y] == -1 && (_mazeData[spos.x+1,spos.y] & (int)Direction.W) != 0) 
          {
            mazeDist[spos.x+1,spos.y] = d;
            MazeCellPosition newpos = new MazeCellPosition(spos.x+1, spos.y);
            newsteps.Add(newpos);
            if(newpos.x == xDest && newpos.y == yDest) 
                validpath = true;
          }
        }
        steps = newsteps;
      }
      // No valid path
      if(!validpath) 
          return null;

      // Count the distance from goal, set the end of the list
      mazeDist[xDest,yDest] = d;

      // Create the new solution steplist
      List<MazeCellPosition> finalSolution = new List<MazeCellPosition>();  

      int curx = xDest;
      int cury = yDest;

      finalSolution.Add(new MazeCellPosition(curx, cury));

      // Each pass moves to an open neighbour whose distance is one less, and the cell that first
      // reached the current one always qualifies. The found flag lets only the first match apply,
      // so each pass moves exactly one step.
      while(!(curx == xSource && cury == ySource)) 
      {
        d = mazeDist[curx,cury];
        bool found =false;
 
        // north
        if(cury>0 && found==false && mazeDist[curx,cury-1] == (d-1) && (_mazeData[curx,cury] & (int)Direction.N) != 0) 
        {
          cury--;
          found = true;
          finalSolution.Add(new MazeCellPosition(curx,cury));
        }
				
        // west
        if(curx>0 && found==false && mazeDist[curx-1,cury] == (d-1) && (_mazeData[curx,cury] & (int)Direction.W) != 0) 
        {
          curx--;
          found = true;
          finalSolution.Add(new MazeCellPosition(curx,cury));
        }
				
        // south
        if(cury<_mazeSizeY-1 && found==false && mazeDist[curx,cury+1] == (d-1) && (_mazeData[curx,cury+1] & (int)Direction.N) != 0) 
        {
          cury++;
          found = true;
          finalSolution.Add(new MazeCellPosition(curx,cury));
        }
				
        // east
        if(curx<_mazeSizeX-1 && found==false && mazeDist[curx+1,cury] == (d-1) && (_mazeData[curx+1,cury] & (int)Direction.W) != 0) 
        {
          curx++;
          found = true;
          finalSolution.Add(new MazeCellPosition(curx,cury));
        }
        // if nowhere to go ->exit
        if(!found) 
          return null;
      }

      return finalSolution;
    }

    /// <summary>
    /// Row-major index: with _mazeSizeX 5, cell (2,3) maps to 5*3+2 = 17.
    /// </summary>
    private int GetCellIndex(int x, int y)
    {
      return _mazeSizeX * y + x;
    }

    /// <summary>
    /// Follows parent links until it reaches a negative entry, and returns that root index, which
    /// names the cell's set.
    /// </summary>
    private int GetBaseCell(int index)
    {
      int tempindex = index;
      while(_mazeBase[tempindex] >= 0) 
      {
        tempindex = _mazeBase[tempindex];
      }
      return tempindex;
    }

    /// <summary>
    /// Joins two sets by hanging the root of index2 under the root of index1. Trees are never
    /// flattened, so lookups walk the whole chain.
    /// </summary>
    private void MergeCells(int index1, int index2)
    {
      int major = GetBaseCell(index1);
      int minor = GetBaseCell(index2);
      _mazeBase[minor] = major;
    }
  }
   

  /// <summary>
  /// A grid coordinate used in Solve's result list.
  /// </summary>
  public class MazeCellPosition 
  {
    public int x;
    public int y;

    public MazeCellPosition()
    {
    }

    public MazeCellPosition(int xp, int yp)
    {
      x = xp;
      y = yp;
    }
  }

  /// <summary>
  /// One cell of the generation walk, plus the mask of directions already tried there.
  /// </summary>
  class MazeState 
  {
    public int x;
    public int y;
    public int dir;

    public MazeState(int tx, int ty, int td)
    {
      x = tx;
      y = ty;
      dir = td;
    }

    /// <summary>
    /// Copies the state, so a pushed entry is not changed by later moves of the live state.
    /// </summary>
    public MazeState(MazeState s)
    {
      x = s.x;
      y = s.y;
      dir = s.dir;
    }
  }

  /// <summary>
  /// A last-in, first-out list of objects built on an ArrayList. Pop and Top return null instead of
  /// throwing when it is empty, and AnalyzeCell relies on this to end the walk.
  /// </summary>
  class Stack 
  {
    readonly ArrayList _stack;

    public Stack()
    {
      _stack = new ArrayList();
    }

    public IEnumerator GetEnumerator()
    {
      return _stack.GetEnumerator();
    }

    public int Count
    {
      get { return _stack.Count; }
    }

    public object Push(object o)
    {
      _stack.Add(o);
      return o;
    }

    public object Pop()
    {
      if(_stack.Count>0)
      {
        object o = _stack[_stack.Count-1];
        _stack.RemoveAt(_stack.Count-1);
        return o;
      }
      return null;
    }

    public object Top()
    {
      return _stack.Count > 0 ? _stack[_stack.Count - 1] : null;
    }

    public bool Empty()
    {
      return _stack.Count == 0;
    }
  }
}
