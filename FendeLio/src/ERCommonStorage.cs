using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Windows.Forms;
using System.Resources;
using System.Threading;

using FendeLio.Accounts;
using FendeLio.Settings;
using FendeLio.Statuses;
using FendeLio.Templates;
using FendeLio;

namespace FendeLio
{	
	/// <summary>
	/// Typed settings kept in one object array, indexed by subclass-defined positions; the indexer
	/// setter raises ModifiedEvent only when a value really changes.
	/// </summary>
	public abstract class ERCommonStorage : IDisposable, IXmlSerializable
	{
		private object[] storage;
		private ERCommonStorageModified t;
		private bool propertyInitPhase;
		private object tag;	

		public ERCommonStorage(int size)
		{
			storage = new object[size];
			// EnsureDefaults runs from the base constructor, before any subclass field
			// initializers or constructor body have run.
			EnsureDefaults();    
		}
		
		public ERCommonStorage(object[] storage)
		{
			// The given array is used as is, not copied, so the caller and this store share it.
			this.storage = storage;
			EnsureDefaults();
		}
		
		protected abstract void EnsureDefaults();

		// Helper functions that retrieve typed values from an object array
		protected bool GetBool(int i) { return (bool)storage[i]; }
		protected int GetInt(int i) { return (int)storage[i]; }
		protected string GetString(int i) { return (string)storage[i]; }
		/// <summary>
		/// The stored value must be a boxed int; a null slot throws here.
		/// </summary>
		protected object GetEnum(int i, Type enumType) { return Enum.ToObject(enumType, (int)this[i]); }
		
		protected void SetEnum(int i, object value) { this[i] = value; }
		
		protected void EnsureNonNullDefault(int i, object def)
		{
			// Only fills empty slots, so a value already present is never overwritten by a
			// default.
			if (storage[i] == null && def != null)
				storage[i] = def;   
		}
		
		protected void FireModifiedEvent()
		{
			if (t != null)
				t(this);
		}
		
		/// <summary>
		/// Writes directly, bypassing change detection and the modified event.
		/// </summary>
		protected void SetStorage(int i, object value) { storage[i] = value; }

		protected virtual object this[int i]
		{
			// The getter just fetches the value from our object array
			get { return storage[i]; }
			
			// The set does a bit of juggling. Basically, the setter fires the modified event if
			// the value actually changed.
			set
			{
				// During property init every write is stored silently, with no comparison and no
				// event.
				bool modified = propertyInitPhase;
				if (modified) 
				{
					storage[i] = value;
					return;
				}
				else
				{
					// Equals on the boxed values, so an int 5 and a long 5 count as different and
					// fire the event.
					if (storage[i] != null)
						modified = (value == null || !value.Equals(storage[i]));
					else if (value != null)
						modified = !value.Equals(storage[i]);
				}
				
				// modified values are fired (the modified event / and commit them in our storage)
				if (modified)
				{
					storage[i] = value;
					FireModifiedEvent();
				}
			}
		}
		
		public void SetIfNonNull(int i, object value)
		{
			// A null value leaves the slot untouched rather than clearing it; no event is fired.
			if (value != null) SetStorage(i, value);
		}
		public void SetIfNonNull(int i, bool? value)
		{
			if (value != null && value.HasValue) SetStorage(i, value.Value);
		}
		public void SetIfNonNull(int i, int? value)
		{
			if (value != null && value.HasValue) SetStorage(i, value.Value);
		}
		public void SetIfNonNull(int i, Type enumType, int value)
		{
			try
			{
				// An unknown type or bad enum type is swallowed; the raw int is stored, not the
				// enum object, so GetEnum can cast it back.
				object enm = Enum.ToObject(enumType, value);
				if (enm != null) SetStorage(i, value);
			}
			catch { }
		}
		public void SetIfNonNull(int i, Type enumType, int? value)
		{
			if (value != null && value.HasValue)
				SetIfNonNull(i, enumType, value.Value);
		}

		public event ERCommonStorageModified ModifiedEvent
		{
			// synchronized addition and removal of the "Modified-event callback". We really don't
			// need synchronization, since our events are added/removed using the main thread.
			// However, why not do it properly? 
			add   
			{
				ERCommonStorageModified oldValue, newValue;
				// Lock-free add: retry until no other thread replaced the delegate between the
				// read and the swap.
				do 
				{
					oldValue = t; 
					newValue = (ERCommonStorageModified)Delegate.Combine(oldValue, value);
				} while ((object)oldValue != (object)System.Threading.Interlocked.CompareExchange(ref t, newValue, oldValue));
			}
			remove 
			{
				ERCommonStorageModified oldValue, newValue;
				do 
				{
					oldValue = t; 
					newValue = (ERCommonStorageModified)Delegate.Remove(oldValue, value);
				} while ((object)oldValue != (object)System.Threading.Interlocked.CompareExchange(ref t, newValue, oldValue));
			}
		}

		public void StartPropertyInit() { propertyInitPhase = true;  }
		/// <summary>
		/// Leaving init fills any slot still null with its default; this raises no event.
		/// </summary>
		public void EndPropertyInit() { propertyInitPhase = false; EnsureDefaults(); }

		protected void SetStorage(object[] value) { storage = value; }

		public int Size { get { return storage.Length; } }

		/// Fetch the internal storage as an array of objects. This is where each value is stored
		public object[] CommonStorage { get { return storage; } }

		/// A variable that you can use for whatever you want.
		public object Tag { get { return tag; } set { tag = value; } }
		
		public abstract void WriteToXml(XmlWriter writer);

		protected virtual void Copy(object dest)
		{
			ERCommonStorage osDest = dest as ERCommonStorage;

			// The destination shares the same event subscribers and tag as the source.
			osDest.propertyInitPhase = propertyInitPhase;
			osDest.t = t;
			osDest.tag = tag;
		}

		public virtual void Dispose()
		{
			Dispose(0);
		}
		
		private static int _getHashCodeFromStorage(ICollection<object> stor)
		{
			int ret = 0;
			
			if (stor != null)
			{
				// Nested object collections are summed recursively; nulls contribute nothing. A
				// sum, so swapping two values gives the same hash.
				foreach (object o in stor)
					if (o is ICollection<object>)
						ret += _getHashCodeFromStorage(o as ICollection<object>);
					else if (o != null)
						ret += o.GetHashCode();
			}
			
			return ret;
		}
		
		/// Gets the sum of hash codes for all items in the storage (this includes nested
		/// storages, which are contained within templates etc.).
		public int GetHashCodeFromStorage()
		{
			return _getHashCodeFromStorage(storage);
		}

		/// Dispose all object from a given index. This can be useful if the object is
		/// retrieved from a short term storage.
		protected void Dispose(int fromIndex)
		{
			// Slots before fromIndex keep their values; the array itself stays the same length.
			for (int i = fromIndex; i < storage.Length; ++i)
				storage[i] = null;
		}
	}
}
