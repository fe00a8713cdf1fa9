/*
 * Keeps DateTimeInterval items in DateTimeIntervalComparer order and answers point queries against
 * them. Sort, SortedInsert and the binary searches all rely on that order, so the list must be
 * sorted by it before any SortedFind call. Merge sorts the list itself and then collapses
 * overlapping or touching intervals into a non-overlapping sequence. Lookups truncate the query
 * point to whole minutes and count an interval as containing a point from its start up to, but not
 * including, its end. The bListMerged flag tells a lookup that the list is already merged, which
 * lets it check only the intervals next to the binary-search position instead of scanning.
 */
using System;
using System.Data.SqlTypes;
using System.Collections.Generic;

namespace FendeLio.Schedules
{
   public class DateTimeIntervalList : List<DateTimeInterval>
   {
	   private const string dbgMODULENAME = "DateTimeIntervalList";
	   private static IComparer<DateTimeInterval> m_cmpDefault = new DateTimeIntervalComparer();

	   public static IComparer<DateTimeInterval> DefaultComparer
	   {
			get
			{
			   return m_cmpDefault;
			}
	   }
      public void Sort()
      {
         Sort(m_cmpDefault);
      }
	   public int SortedFind(DateTimeInterval dti)
	   {
		   return SortedFind(dti, 0, m_cmpDefault);
	   }
	   public int SortedFind(DateTimeInterval dti, int iFrom)
	   {
		   return SortedFind(dti, iFrom, m_cmpDefault);
	   }
	   public int SortedFind(DateTimeInterval dti, int iFrom, IComparer<DateTimeInterval> cmp)
	   {
		   // List.BinarySearch returns the matching index or, when there is no match, the bitwise
		   // complement of the insertion point, so a negative result means not found; only the
		   // range from iFrom to the end is searched.
		   return this.BinarySearch(iFrom, this.Count - iFrom, dti, cmp);
	   }
      public int SortedFindAfter(DateTime dtPoint,
                                 bool bListMerged)
      {
         int idResult = -1;
         if (bListMerged)
         {
            int iFound;
            int iAfter;
            int iBefore;
            // The merged lookup yields either the index that contains the point or the next
            // interval after it; for a point past the last interval neither exists and the result
            // stays -1.
            iFound = SortedFind(dtPoint, out iAfter, out iBefore, true);
            if (iFound != -1)
            {
               idResult = iFound;
            }
            else if (iAfter != -1)
            {
               idResult = iAfter;
            }
         }
         else
         {
            int iCount = this.Count;
            dtPoint = DateTools.RemoveSeconds(dtPoint);
            for (int i = 0; i < iCount; i++)
            {
               DateTimeInterval dti = this[i];
               // Without merging, intervals may overlap, so every entry is scanned and the first
               // containing dtPoint, or else the first starting after it, wins.
               if ((dtPoint == dti.Start) || (dtPoint < dti.Start) || (dtPoint > dti.Start && (dti.NoEnd || dtPoint < dti.End)))
               {
                  idResult = i;
                  break;
               }
            }
         }
         return idResult;
      }
      /// <summary>
      /// Returns the full index range of intervals containing dtPoint, starting from whichever one
      /// SortedFind hits and widening in both directions.
      /// </summary>
      public bool SortedFindAll(DateTime dtPoint, out int iFirst, out int iLast, bool bListMerged)
      {
         int iAfter = -1;
         int iBefore = -1;
         int iFound = -1;
         // remove seconds
	      dtPoint = DateTools.RemoveSeconds(dtPoint);
	      iFound = SortedFind(dtPoint, out iAfter, out iBefore, bListMerged, m_cmpDefault);
         if (iFound == -1)
         {
            iFirst = -1;
            iLast = -1;
            return false;
         }
         iFirst = iFound;
         iLast = iFound;
         int iCount = Count;
         for (int i = iFound + 1; i < iCount; i++)
         {
            DateTimeInterval dti = this[i];
            if ((dtPoint == dti.Start) || (dtPoint > dti.Start && (dti.NoEnd || dtPoint < dti.End)))
            {
               iLast = i;
            }
            else
            {
               // In a merged list the containing intervals are contiguous, so the first miss ends
               // the walk; otherwise every later entry is checked and iLast becomes the last hit.
               if (bListMerged)
               {
                  break;
               }
            }
         }
         for (int i = iFound - 1; i >= 0; i--)
         {
            DateTimeInterval dti = this[i];
            if ((dtPoint == dti.Start) || (dtPoint > dti.Start && (dti.NoEnd || dtPoint < dti.End)))
            {
               iFirst = i;
            }
            else
            {
               if (bListMerged)
               {
                  break;
               }
            }
         }
         return true;
      }
      public int SortedFind(DateTime dtPoint,
                            bool bListMerged)
      {
         int iNext;  // intervals i which will be returned
         int iPrev;  // in case of failure
         return SortedFind(dtPoint, out iNext, out iPrev, bListMerged, m_cmpDefault);
      }
      public int SortedFind(DateTime dtPoint,
                            out int iNextInterval,
                            out int iPrevInterval,
                            bool bListMerged)
      {
         return SortedFind(dtPoint, out iNextInterval, out iPrevInterval, bListMerged, m_cmpDefault);
      }
      public int SortedFind(DateTime dtPoint,
                            out int iNextInterval,   // to check next (if not found) interval or not found; -1 - end of list
                            out int iPrevInterval,   // to check previous interval; -1 if no previous
                            bool bListMerged,        // merged list - start of one interval = end of previous
                            IComparer<DateTimeInterval> cmp) // list has to be in merged order !!!
      {
         int iFound;
         int iInsertPos;
         DateTimeInterval dti = null;
	      dtPoint = DateTools.RemoveSeconds(dtPoint);
         iFound = -1;
         // First we find where would be the item inserted -> it's the first interval which begins after point, or the end of list
         iNextInterval = -1;
         iPrevInterval = -1;
	      // The probe is a zero-length closed interval at the point, so intervals starting at that
	      // minute with a later end, or with no end, sort after the probe and fall inside the
	      // range scanned from iLast down.
	      iInsertPos = SortedFindInsertPos(new DateTimeInterval(dtPoint, 0, false), cmp);

	      // Find first interval which "likes" the point. 
         int iLast;
	      if (iInsertPos < Count)
	      {
		      // An interval starting exactly at the point sits at iInsertPos, so it is included;
		      // when the insert position is past the end of the list, the last element is the
		      // first candidate.
		      iLast = iInsertPos;
	      }
	      else
	      {
		      iLast = iInsertPos-1;
	      }
         // A merged list has no overlaps, so only the interval just before the insert position can
         // still cover the point; an unmerged list is scanned back to index 0.
         int iFirst = (bListMerged) ? iInsertPos-1 : 0;
	      if (iFirst < 0)
	      {
		      iFirst = 0;
	      }
	      // Example with the merged list 09:00-10:00, 10:00-12:00, 13:00-14:00 and the point
	      // 11:00: the insert position is 2, indexes 2 and then 1 are tested, 1 matches, and the
	      // result is next 2 and previous 0. For 12:30 nothing matches, so next is 2 and previous
	      // 1.
	      for (int i = iLast; i >= iFirst; i--)
         {
            dti = this[i];
            if ((dtPoint == dti.Start) || (dtPoint > dti.Start && (dti.NoEnd || dtPoint < dti.End)))
            {
               iFound = i;
               break;
            }
         }
         if (iFound != -1)
         {
            iNextInterval = iFound+1;
            iPrevInterval = iFound-1;
         }
         else
         {
            iNextInterval = iInsertPos;
            iPrevInterval = iInsertPos-1;
         }
         // On an empty list the insert position is 0, the loop is skipped, and both neighbours end
         // up as -1.
         if (iNextInterval >= Count)
         {
            iNextInterval = -1;
         }
         if (iPrevInterval < 0)
         {
            iPrevInterval = -1;
         }
         return iFound; // if -1 -> not found
      }
      public int SortedInsert(DateTimeInterval dti)
      {
         return SortedInsert(dti, m_cmpDefault);
      }
      public int SortedInsert(DateTimeInterval dti, IComparer<DateTimeInterval> cmp) // list has to be in merged order !!!
      {
         // BinarySearch may return any of several equal elements, so a duplicate is inserted just
         // before one of the existing equal items.
         int iInsertPos = SortedFindInsertPos(dti, cmp);
	      if (iInsertPos >= Count)
	      {
		      Add(dti);
	      }
	      else
	      {
		      this.Insert(iInsertPos, dti);
	      }
         return iInsertPos; // inserted at this position
      }
      private int SortedFindInsertPos(DateTimeInterval dti, IComparer<DateTimeInterval> cmp)
      {
	      int iInsertPos = 0;
	      if (Count > 0)
	      {
		      iInsertPos = BinarySearch(dti, cmp);
		      if (iInsertPos < 0)
		      {
			      // -(x + 1) is the same as ~x: it turns BinarySearch's negative not-found result
			      // back into the insertion index, so -3 becomes 2.
			      iInsertPos = -(iInsertPos + 1);
		      }
	      }
	      return iInsertPos;
      }
      public bool Merge()
      {
         bool bResult = false;
         if (Count <= 1)
         {
            return false;
         }
         // Sorting first places each possible absorber before its candidates, so one left-to-right
         // pass with a running oPrevious is enough. Intervals are changed in place, so other
         // holders of those objects see the new End or NoEnd.
         Sort(m_cmpDefault);
         DateTimeInterval oPrevious = this[0];
         int i = 0;
         while (i < Count-1)
         {
            DateTimeInterval oCurrent = this[i+1];
            if (oPrevious.NoEnd)
            {
               // An open-ended interval covers every later one, since all of them start at or
               // after it, so the rest of the list is removed.
               for (int j = Count-1; j > i; j--)
               {
                  RemoveAt(j);
                  bResult = true;
               }
               break; // i will stay as it is
            }
            else
            {
               // With equal starts the comparer puts the shorter closed interval, or a closed one
               // before an open-ended one, first, so dropping the earlier entry keeps the larger.
               // i stays put because oCurrent has moved into slot i.
               if (oPrevious.Start == oCurrent.Start)
               {
                  RemoveAt(i);
                  bResult = true;
                  oPrevious = oCurrent;
               }
               else if (!oCurrent.NoEnd && oPrevious.End >= oCurrent.End)
               {
                  // oCurrent lies inside oPrevious and is dropped; the loop then compares the same
                  // oPrevious with the element that moved into slot i + 1.
                  RemoveAt(i + 1);
                  bResult = true;
               }
               else if (!oCurrent.NoEnd && oPrevious.End >= oCurrent.Start)
               {
                  // Overlapping or touching intervals join: 09:00-10:00 followed by 10:00-11:00
                  // becomes 09:00-11:00, because the test uses >=.
                  oPrevious.End = oCurrent.End;
                  RemoveAt(i + 1);
                  bResult = true;
               }
               else if (oCurrent.NoEnd && oPrevious.End >= oCurrent.Start)
               {
                  // The earlier interval becomes open-ended in place, keeping its start.
                  oPrevious.NoEnd = true;
                  RemoveAt(i + 1);
                  bResult = true;
               }
               else
               {
                  // A gap separates the two, so oCurrent becomes the interval that later ones are
                  // merged into.
                  oPrevious = oCurrent;
                  i++;
               }
            }
         }
         return bResult;
      }
      public override string ToString()
      {
         // Items are joined with newline characters; an empty list yields an empty string rather
         // than null.
         string sResult = null;
         foreach(DateTimeInterval dti in this)
         {
            if (sResult == null)
            {
               sResult = dti.ToString();
            }
            else
            {
               sResult = sResult + "\n" + dti.ToString();
            }
         }
         if (sResult == null)
         {
            sResult = "";
         }
         return sResult;
      }
   }
}
