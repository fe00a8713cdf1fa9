using System;
using System.Collections.Generic;

namespace FendeLio.Settings
{
    /// <summary>
    /// Setting that aggregates sequence of CommonStorageObjectWrappers
    /// </summary>
    public class AggrSetting<T> :
        Setting<IList<object[]>>, IList<T>
    {

    #region Private static & instance attributes

        /// <summary>
        /// Kept index-aligned with Value: objs[i] wraps Value[i], and every mutator below updates
        /// both lists.
        /// </summary>
        private List<T> objs;

    #endregion

    #region CONSTRUCTORS

        /// <summary>
        /// Set store holding this setting and ID of this setting
        /// </summary>
        public AggrSetting(SettingStore store, AppSetting settingId)
            : base(store, settingId, null)
        {
            // Built from the storage already present in the shared slot, so settings sharing an id
            // see the same items. An empty slot gets a new list.
            CreateObjs(Value);
            if (Value == null) {
                // Goes through SetValue, so a new AggrSetting starts out marked as altered.
                Value = new List<object[]>(10);
            }
        }

    #endregion

    #region METHODS
    #region Private

        private void CreateObjs(ICollection<object[]> value) {
            if (value != null) {
                objs = new List<T>(value.Count);
                foreach (object[] os in value) {
                    // T needs a constructor taking one object[]; each wrapper shares that array
                    // with the common storage.
                    objs.Add( (T)Activator.CreateInstance(typeof(T), new object[] { os }));
                }
            } else {
                objs = new List<T>(10);
            }
        }

    #endregion
    #region Public, protected & private

        public override void AlterValue(object value)
        {
            if (value != null) {
                // A value of any other type is silently ignored, whereas InitValue throws for one.
                if (value is ICollection<object[]>) {
                    CreateObjs((ICollection<object[]>)value);
                    base.AlterValue(value);
                }
            } else {
                // Null becomes an empty list so that Value.Add and the other mutators never hit
                // null.
                CreateObjs(null);
                base.AlterValue(
                    new List<object[]>(10)
                );
            }
        }

        public override void SetValue(object value) {
            // Skips the equality check in BaseSetting, so every assignment counts as altered.
            this.AlterValue(value);
        }

        public override void InitValue(object value) {
            if (value != null) {
                if (value is ICollection<object[]>) {
                    CreateObjs((ICollection<object[]>)value);
                    base.InitValue(value);
                } else {
                    throw new APIUsageException(
                        string.Format(
                            "Only objects of type ICollection<object[]> can" +
                            " be set, got {0}",
                            value.GetType().Name
                        )
                    );
                }
            } else {
                // objs is rebuilt empty here, so the wrappers stay aligned with the new empty
                // storage.
                CreateObjs(null);
                base.InitValue(new List<object[]>(10));
            }
        }

        /// <summary>
        /// WrappedObject property is different from Setting<..>.Value property -
        /// this one return objects of type T while the attribute returns
        /// CommonStorage
        /// </summary>
        public List<T> WrappedObject {
            get { return objs; }
        }

        /// <summary>
        /// Change value of this object based on another collection, dereference
        /// old collection.<br />
        /// If another collection is collection -> clear it.<br />
        /// If another collection is this object then do noting.<br />
        /// </summary>
        /// <param name="items">T objects to init this object</param>
        public void ReinitFromCollection(ICollection<T> items) {
            if (items != null) {
                // Reinitialising from its own wrapper list is a no-op; otherwise the new lists
                // would be built from the one being replaced.
                if (items != objs) {
                    Value = new List<object[]>(items.Count);
                    objs = new List<T>(items.Count);
                    Add(items);
                }
            } else {
                // Goes through AlterValue(null), which installs empty lists.
                Value = null;
                // will set as in ctor Value = new List<object[]>(10);
            }
        }

        private void IWasAltered() {
            altered = true;
            store.FireSettingAlteredEvent(id);
        }

        #region Import from IList<T> interface

        /// <summary>
        /// Add objects of type T and announce the altering
        /// </summary>
        /// <param name="items">T objects to add to this object</param>
        public void Add(ICollection<T> items) {
            foreach (T item in items) {
                AddNoAnnounce(item);
                // Fires once per item; an empty collection fires nothing and leaves the altered
                // flag unchanged.
                IWasAltered();
            }
        }

        public int IndexOf(T item) {
            return objs.IndexOf(item);
        }

        /// <summary>
        /// Insert an object of type T at the given position (position is zero-based).
        /// </summary>
        public void Insert(int index, T item) {
            objs.Insert(index, item);
            // Each item must implement ERCommonStorage, otherwise the cast yields null and this
            // dereference fails.
            Value.Insert(index,
                ((object)item as ERCommonStorage).CommonStorage
            );
            IWasAltered();
        }

        /// <summary>
        /// Remove an object from the given position (position is zero-based).
        /// </summary>
        public void RemoveAt(int index) {
            objs.RemoveAt(index);
            Value.RemoveAt(index);
            IWasAltered();
        }

        /// <summary>
        /// The object at the given position  (position is zero-based).
        /// </summary>
        public T this[int index] {
            get {
                return objs[index];
            }
            set {
                objs[index] = value;
                // The wrapper's storage replaces the slot in the common list so both stay aligned.
                Value[index] = ((object)value as ERCommonStorage).CommonStorage;
                IWasAltered();
            }
        }

        /// <summary>Add new objects.
        /// </summary>
        public void Add(T item) {
            AddNoAnnounce(item);
            IWasAltered();
        }

        private void AddNoAnnounce(T item) {
            objs.Add(item);
            Value.Add(((object)item as ERCommonStorage).CommonStorage);
        }

        /// <summary>
        /// Clears the entire list.
        /// </summary>
        public void Clear() {
            objs.Clear();
            Value.Clear();
            // Marks the setting altered even when the list was already empty.
            IWasAltered();
        }

        /// <summary>
        /// Determines whether the list contains the given object.
        /// </summary>
        public bool Contains(T item) {
            return objs.Contains(item);
        }

        /// <summary>
        /// Copies the entire list to an array starting at the given index
        /// in the receiving array.
        /// </summary>
        /// <param name="arrayIndex">The array index (zero-based) to start copying to.</param>
        public void CopyTo(T[] array, int arrayIndex) {
            objs.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// The number of items contained in the list.
        /// </summary>
        public int Count {
            get {
                return objs.Count;
            }
        }

        /// <summary>
        /// This will always return false.
        /// </summary>
        public bool IsReadOnly {
            get {
                return false;
            }
        }

        public bool IsEmpty() {
            return Count == 0;
        }

        /// <summary>
        /// Removes a specific object if found in the list. If exists the
        /// altered flag is set to true.
        /// </summary>
        public bool Remove(T item) {
            // Removal is by the wrapper's equality as used by List<T>.IndexOf, and only the first
            // match is removed.
            int index = IndexOf(item);
            if (index >= 0) {
                RemoveAt(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the enumerator for this collection.
        /// </summary>
        public IEnumerator<T> GetEnumerator() {
            return (IEnumerator<T>)objs.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return ((System.Collections.IEnumerable)objs).GetEnumerator();
        }

        #endregion

    #endregion
    #endregion

    }

}
