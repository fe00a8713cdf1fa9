/*
 * Command queue read through a cursor. Head returns the entry at the cursor, SkipHead moves past
 * it and RemoveHead deletes it in place, so skipped entries stay for a later pass.
 * ResetOnNextMessage makes the next skip or removal rewind the cursor to the front, and Clear
 * rewinds it as well.
 */
using FendeLio.Logging;
using System;
using System.Collections.Generic;

namespace FendeLio.AddinComm
{
	public class ACMessages :
		System.Collections.CollectionBase
	{
		ERLogger log = new ERLogger(typeof(ACMessages));

		private int current;
		private bool resetOnNext;

		public ACMessage this[int index]
		{
			get { return (ACMessage)List[index]; }
			set { List[index] = value; }
		}

		public int Add(ACMessage entry)
		{
			return List.Add(entry);
		}

		public void Remove(ACMessage entry)
		{
			List.Remove(entry);
		}

		public void Push(ACMessage entry)
		{
			List.Add(entry);
		}

		public ACMessage Head()
		{
			return (ACMessage)List[current];
		}

		public void SkipHead()
		{
			if (resetOnNext)
			{
				Reset();
			}
			else
			{
				current++;
			}
		}

		public void RemoveHead()
		{
			List.RemoveAt(current);

			if (resetOnNext)
			{
				Reset();
			}
		}

		public bool HasMessages()
		{
			return List.Count > current;
		}

		public void Reset()
		{
			current = 0;
			resetOnNext = false;
		}

		public void ResetOnNextMessage()
		{
			resetOnNext = true;
		}

		public bool IsMessageFoundAfterCurrent(ACMessage entry)
		{
			// True only for entries strictly after the cursor; the head itself and absent entries
			// (IndexOf gives -1) give false.
			return List.IndexOf(entry) > current;
		}

		protected override void OnClear()
		{
			Reset();
		}
	}
}
