/*
 * Orders intervals by start. For equal starts, closed intervals come first in ascending end order,
 * followed by open-ended ones, which compare equal to each other; the list class uses this order
 * for sorting, binary search and merging.
 */
using System;
using System.Data.SqlTypes;
using System.Collections.Generic;

namespace FendeLio.Schedules
{
   public class DateTimeIntervalComparer : IComparer<DateTimeInterval>
   {
      int IComparer<DateTimeInterval>.Compare(DateTimeInterval x, DateTimeInterval y)
      {
         int iResult;
         iResult = x.Start.CompareTo(y.Start);
         if (iResult == 0)
         {  // both start at the same time
            if (x.NoEnd)
            {
               iResult = (y.NoEnd) ? 0 : 1;
            }
            else
            {
               if (y.NoEnd)
               {
                  iResult = (x.NoEnd) ? 0 : -1;
               }
               else
               {
                  iResult = x.End.CompareTo(y.End);
               }
            }
         }
         return iResult;
      }
   }
}
