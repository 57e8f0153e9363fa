using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;

namespace NuCalc
{
    /// <summary>
    /// A static class for useful functions.
    /// </summary>
    public static class Tool
    {
        public static vect[] ReadCSV(string infile)
        {
            using StreamReader stream = new StreamReader(infile); // Stream
            List<vect> vs = new List<vect>();
            while(!stream.EndOfStream)
            {
                // Spaces are stripped before the '#' check, so "  # note" is also skipped as a
                // comment.
                string row = stream.ReadLine().Replace(" ", ""); // Reading by row.
                if (row.StartsWith("#")) continue;  // Checking if the row is a comment row or not.
                // Removing empty entries drops blank lines entirely and turns "1,,2" into two
                // values.
                string[] cells = row.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries); //Splitting the string.
                if(cells.Length>=1)
                {
                    vect v = new vect(cells.Length); // Creating a new vector.
                    for(int i=0; i<cells.Length; i++)
                    {
                        // Values are read with a decimal point, whatever the culture, and
                        // non-numeric text throws FormatException. The imaginary part is always
                        // zero.
                        v[i] = new System.Numerics.Complex(double.Parse(cells[i], CultureInfo.InvariantCulture), 0);
                    }
                    vs.Add(v); // Add to a list.
                }
            }
            stream.Close();
            return vs.ToArray();
        }
    }
}
