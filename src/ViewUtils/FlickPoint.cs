/*
 * Holds two 16-bit coordinates, set directly or split from one int, with X from Flicks.GetLoWord
 * and Y from Flicks.GetHiWord. Convert refills an existing value in the same way.
 */
using System;

namespace MediaController.ViewUtils
{
    public struct FlickPoint
        {
            public FlickPoint(Int16 x, Int16 y) 
            { 
                X = x; 
                Y = y; 
            }

            public FlickPoint(int nVal) 
            { 
                X = Flicks.GetLoWord(nVal); 
                Y = Flicks.GetHiWord(nVal); 
            } 

            public void Convert(int nVal)
            {
                X = Flicks.GetLoWord(nVal);
                Y = Flicks.GetHiWord(nVal);
            }

            public Int16 X; 
            public Int16 Y; 
        }
}
