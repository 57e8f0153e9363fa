/*
 * Holds one calibration state: a grid of unsigned values with a reference value, a physical value
 * and a display name. The grid is stored as [column, row], so Width is the first dimension.
 * Setting Width or Heigth rebuilds the grid.
 */
using System;

namespace TalvaBex.Calibration;

public class CalibrationState : ICloneable
{
    private uint[,] data;

    public string StateName { 
        get
        {
            // With no name set, it falls back to the number, e.g. StateNumber 3 gives "State 3".
            if (!string.IsNullOrEmpty(stateName)) return stateName;
            else return $"State {StateNumber}";
        }
        set
        {
            stateName = value;
        }
    }

    public uint AdcReferenceValue { get; set; }
    public float PhysicalValue { get; set; }
    public int Width
    {
        get => data.GetLength(0);
        // Cells inside both the old and new bounds keep their values; new cells start at 0.
        set => ResizeArray(ref data, value, Heigth);
    }
    public int Heigth
    {
        get => data.GetLength(1);
        set => ResizeArray(ref data, Width, value);
    }

    public int StateNumber { get; set; }

    private string stateName = string.Empty;

    public CalibrationState(int width, int height)
    {
        data = new uint[width, height];
    }

    public uint this[int row, int column]
    {
        get
        {
            // Only upper bounds are checked. A row or column at or past the size reads as 0, and a
            // write there is dropped.
            if (column < Width && row < Heigth)
            {
                return data[column, row];
            }
            else
                return 0;
        }
        set
        {
            if (column < Width && row < Heigth)
            {
                data[column, row] = value;
            }
            else
            {
                return;
            }
        }
    }

    public object Clone()
    {
        // Shallow copy: the clone shares the same grid array until either one is resized.
        return MemberwiseClone();
    }

    private void ResizeArray<T>(ref T[,] original, int rows, int cols)
    {
        var newArray = new T[rows, cols];
        int minRows = Math.Min(rows, original.GetLength(0));
        int minCols = Math.Min(cols, original.GetLength(1));
        for (int r = 0; r < minRows; r++)
        {
            for (int c = 0; c < minCols; c++)
                newArray[r, c] = original[r, c];
        }
        // Assigning through ref swaps the caller's field to the new array.
        original = newArray;
    }
}
