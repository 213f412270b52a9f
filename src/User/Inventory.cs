/*
 * Tracks how many of each configured item a player holds, building one ItemType counter for every
 * item definition in the InventoryData list and applying any starting amounts. Every change made
 * through the Amount setter is clamped to 0..MaxQuantity and raises AmountChanged with the
 * previous value. The inventory listens to that event to record newly gained items for
 * notification and to re-raise ItemAmountChanged. Item packs are expanded into their entries when
 * added or checked. Save writes amounts keyed by unique id plus the notified ids, and Load
 * restores both without raising any events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRIBEVEL.Core;
using UnityEngine;


namespace User
{
    /// <summary>
    /// User inventory
    /// </summary>
    public class Inventory : ISaveable, IList<Inventory.ItemType>
    {
        /// <summary>
        /// An item inside of the inventory
        /// </summary>
        public class ItemType : ISaveable
        {
            /// <summary>
            /// The definition this counter belongs to; it also serves as the dictionary key in the
            /// owning inventory.
            /// </summary>
            private InventoryItemData _data;
            private int               _amount;

            public ItemType(InventoryItemData data) { _data = data; }

            public InventoryItemData Data { get { return _data; } }

            public event Action<int> AmountChanged;

            public int Amount
            {
                get { return _amount; }
                set
                {
                    // Clamps into 0..MaxQuantity: with MaxQuantity 10, a value of 14 becomes 10
                    // and -3 becomes 0. If the clamped value equals the current one, the setter
                    // returns early and no event fires, as when adding to a maxed item.
                    int new_amount = Mathf.Max(Mathf.Min(value, _data.MaxQuantity), 0);
                    if(_amount == new_amount) return;

                    int old_amount = _amount;
                    _amount = new_amount;

                    // Listeners get the old amount; the new one is already readable through
                    // Amount.
                    if(AmountChanged != null) AmountChanged(old_amount);
                }
            }

            public bool IsMaxedOut { get { return _amount >= _data.MaxQuantity; } }

            public bool CanAdd(int amount)
            {
                int exceeded;
                return CanAdd(amount, out exceeded);
            }

            public bool CanAdd(int amount, out int exceeded)
            {
                // With 7 held, MaxQuantity 10 and 5 to add, exceeded is 2 and the result is false.
                // Negative amounts always give exceeded 0 and true, since only the upper limit is
                // checked.
                exceeded = Mathf.Max(_amount + amount - _data.MaxQuantity, 0);
                return exceeded == 0;
            }

            /// <summary>
            /// Applies the same clamping as the Amount setter but writes the field directly, so
            /// AmountChanged is not raised.
            /// </summary>
            public void SetAmount(int amount) { _amount = Mathf.Max(Mathf.Min(amount, _data.MaxQuantity), 0); }

            public SaveValue Save(SaveDocument document) { return new SaveObject { [SaveTag.Amount] = Amount }; }

            public void Load(SaveValue saveValue, SaveDocument document)
            {
                SaveObject saveObject = saveValue as SaveObject;
                if(saveObject == null) return;

                // Writes the stored value straight to the field, with no clamping and no
                // AmountChanged event.
                _amount = (int)saveObject[SaveTag.Amount];
            }

            private enum SaveTag
            {
                Amount
            }
        }

        [Serializable]
        public class InventoryData
        {
            [Serializable]
            public class InitialItem
            {
                [SerializeField] private InventoryItemData _item;
                [SerializeField] private int               _amount;

                public InventoryItemData Item   { get { return _item; } }
                public int               Amount { get { return _amount; } }
            }

            [SerializeField] private List<InitialItem> _initialItems;
            [SerializeField] private List<InventoryItemData> _items;

            public List<InitialItem> InitialItems { get { return _initialItems; } }
            public List<InventoryItemData> Items { get { return _items; } }

            /// <summary>
            /// Filters by runtime type, so subclasses of T are included, in configured list order.
            /// </summary>
            public IEnumerable<T> GetItems<T>() where T : InventoryItemData { return _items.OfType<T>(); }

            /// <summary>
            /// Returns the first definition whose UniqueId matches, or null when none does.
            /// </summary>
            public InventoryItemData FindItem(string id) { return _items.Find(d => d.UniqueId == id); }
        }

        public Inventory(InventoryData data)
        {
            _data = data;

            _items = new Dictionary<InventoryItemData, ItemType>();
            _notify = new HashSet<InventoryItemData>();

            // Every configured definition gets exactly one wrapper; a repeated definition in the
            // list would make Dictionary.Add throw.
            foreach(InventoryItemData item_data in _data.Items)
            {
                ItemType item = new ItemType(item_data);

                // find initial item
                InventoryData.InitialItem initial_item = _data.InitialItems.Find(i => i.Item == item.Data);
                // The starting amount goes through the clamping setter before the handler below is
                // attached, so initial stock triggers neither a notification nor
                // ItemAmountChanged. When several entries share an item, Find uses the first one.
                if(initial_item != null) item.Amount = initial_item.Amount;

                // add item to dictionary
                _items.Add(item_data, item);

                // start listening to amount changed
                item.AmountChanged += (oldAmount) =>
                {
                    // add item to visually notify and save, if:
                    // - it needs to notify (configured in the item data)
                    // - it was zero before placing at least 1 item
                    if(item.Data.Notify && oldAmount == 0 && item.Amount > 0)
                    {
                        // The set ignores an item that is already present, but NotifyChanged still
                        // fires each time an item goes from zero to a positive amount.
                        _notify.Add(item.Data);
                        if(NotifyChanged != null) NotifyChanged();
                    }

                    // dispatch event
                    if(ItemAmountChanged != null) ItemAmountChanged(item, oldAmount);
                };
            }
        }

        private Dictionary<InventoryItemData, ItemType> _items;
        private InventoryData            _data;

        /// <summary>
        /// Throws KeyNotFoundException for a definition that is not in the configured list.
        /// </summary>
        public ItemType this[InventoryItemData data] { get { return _items[data]; } }

        /// <summary>
        /// fire when any item amount is changed
        /// </summary>
        public event Action<ItemType, int> ItemAmountChanged;

        /// <summary>
        /// all items stored in inventory data of the specified type
        /// </summary>
        public IEnumerable<ItemType> GetItems<T>() where T : InventoryItemData
        {
            // Maps each matching definition to its wrapper, keeping configured order.
            return _data.GetItems<T>().Select(id => _items[id]);
        }

        /// <summary>
        /// all items stored in inventory data of the specified type
        /// </summary>
        public IEnumerable<T> GetItemsData<T>() where T : InventoryItemData
        {
            return _data.GetItems<T>();
        }

        public int GetItemsAmount<T>() where T : InventoryItemData
        {
            // Sums the current amounts of every item of type T, including subclasses.
            int amount = 0;
            foreach(var item in GetItems<T>())
                amount += item.Amount;
            return amount;
        }

        #region IList.

        /// <summary>
        /// The position comes from the configured list, and it is -1 when the wrapper's definition
        /// is not listed.
        /// </summary>
        public int IndexOf(ItemType item) { return _data.Items.IndexOf(item.Data); }
        public void Insert(int index, ItemType item) { throw new NotSupportedException(); } // not supported, read-only
        public void RemoveAt(int index) { throw new NotSupportedException(); } // not supported, read-only
        public void Add(ItemType item) { throw new NotSupportedException(); } // not supported, read-only
        public void Clear() { throw new NotSupportedException(); } // not supported, read-only
        /// <summary>
        /// Checks whether the wrapper belongs to this inventory. Contains(InventoryItemData) below
        /// instead checks for a positive amount.
        /// </summary>
        public bool Contains(ItemType item) { return _items.ContainsValue(item); }
        public void CopyTo(ItemType[] array, int arrayIndex) { throw new NotSupportedException(); } // not supported, read-only
        public bool Remove(ItemType item) { throw new NotSupportedException(); } // not supported, read-only

        /// <summary>
        /// Counts configured items, including those with zero amount.
        /// </summary>
        public int Count { get { return _data.Items.Count; } }
        public bool IsReadOnly { get { return true; } }
        public ItemType this[int index]
        {
            get { return _items[_data.Items[index]]; }
            set { throw new NotSupportedException(); }
        } // get-only

        public IEnumerator<ItemType> GetEnumerator()
        {
            // Yields the wrappers lazily, in configured order.
            return _data.Items.Select(id => _items[id]).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Data checker.

        public bool ContainsAny<T>() where T : InventoryItemData
        {
            // True when at least one item of type T has a positive amount.
            return _data.GetItems<T>().Any(data => Contains(data));
        }

        public bool Contains(InventoryItemData data) { return _items[data].Amount > 0; }

        #endregion

        #region Add items.

        /// <summary>
        /// Goes through the clamping setter, so any excess is discarded: at 8 of max 10, adding 5
        /// leaves 10. Callers wanting to detect overflow use CanAdd first.
        /// </summary>
        public void Add(InventoryItemData data, int amount) { _items[data].Amount += amount; }

        public void Add(InventoryItemData data) { Add(data, 1); }

        public void Add(ItemData data) { Add(data, 1); }

        public void Add(ItemData data, int amount)
        {
            InventoryItemData inventoryItemData = data as InventoryItemData;
            if(inventoryItemData != null)
            {
                Add(inventoryItemData, amount);
                return;
            }

            ItemPackData itemPackData = data as ItemPackData;
            if(itemPackData == null) return;

            // Each pack copy is applied entry by entry. With amount 2 and entries (A,3),(B,1), A
            // receives two separate +3 steps, each clamped and each able to raise events.
            while(amount-- > 0)
                foreach(var item in itemPackData.Items)
                    Add(item.Item, item.Amount);
        }

        #endregion

        #region Check max items

        public bool CanAdd(InventoryItemData data, int amount) { return _items[data].CanAdd(amount); }
        public bool CanAdd(InventoryItemData data, int amount, out int exceeded) { return _items[data].CanAdd(amount, out exceeded); }

        public bool CanAdd(ItemData data) { return CanAdd(data, 1); }
        public bool CanAdd(ItemData data, out int exceeded) { return CanAdd(data, 1, out exceeded); }
        public bool CanAdd(ItemData data, int amount)
        {
            int _;
            return CanAdd(data, amount, out _);
        }

        public bool CanAdd(ItemData data, int amount, out int exceeded)
        {
            InventoryItemData inventoryItemData = data as InventoryItemData;
            if(inventoryItemData != null)
                return CanAdd(inventoryItemData, amount, out exceeded);

            ItemPackData itemPackData = data as ItemPackData;
            // Data that is neither an inventory item nor a pack cannot be added and reports
            // nothing exceeded.
            if(itemPackData == null) { exceeded = 0; return false; }

            // Each entry is checked for amount packs' worth against the current stock. The exceeded
            // value comes from the first entry that fails.
            foreach(var item in itemPackData.Items)
                if(!CanAdd(item.Item, item.Amount * amount, out exceeded))
                    return false;
            exceeded = 0; return true;
        }

        #endregion

        public void RemoveAll<T>() where T : InventoryItemData
        {
            // Zeroing through the setter raises events only for items that held a positive amount.
            foreach(T data in _data.GetItems<T>())
                _items[data].Amount = 0;
        }

        public void Remove(InventoryItemData data) { Remove(data, 1); }
        /// <summary>
        /// Clamped at zero: removing 5 from 3 leaves 0.
        /// </summary>
        public void Remove(InventoryItemData data, int amount) { _items[data].Amount -= amount; }

        #region Notifications

        private HashSet<InventoryItemData> _notify;

        /// <summary>
        /// Exposes the live set, so changes made by callers do not raise NotifyChanged.
        /// </summary>
        public HashSet<InventoryItemData> Notify { get { return _notify; } }

        /// <summary>
        /// notification changed event.
        /// </summary>
        public event Action NotifyChanged;

        /// <summary>
        /// Returns a snapshot list of the notified items of type T, so later changes to the set do
        /// not affect it.
        /// </summary>
        public IList<T> GetNotify<T>() where T : InventoryItemData { return Notify.OfType<T>().ToList(); }

        /// <summary>
        /// Clears T and its subclasses, the same items GetNotify returns.
        /// </summary>
        public void ClearNotify<T>() where T : InventoryItemData { _notify.RemoveWhere(i => i is T); }

        #endregion

        #region Save and load.

        // tags for serialization
        private enum SaveTag
        {
            /// <summary>
            /// The saved amounts, keyed by each item's UniqueId.
            /// </summary>
            Items,
            /// <summary>
            /// The UniqueIds of items waiting to be notified.
            /// </summary>
            Notify
        }

        public SaveValue Save(SaveDocument document)
        {
            SaveObject saveObject = new SaveObject();

            // save inventory items
            SaveObject saveItems = new SaveObject();
            // Each item is keyed by UniqueId, which Load matches back through FindItem.
            foreach(var i in _items)
                saveItems[i.Key.UniqueId] = i.Value.Save(document);
            saveObject[SaveTag.Items] = saveItems;

            // save notifications
            SaveArray saveNotify = new SaveArray();
            foreach(var i in _notify)
                saveNotify.Add(i.UniqueId);
            saveObject[SaveTag.Notify] = saveNotify;

            return saveObject;
        }

        public void Load(SaveValue saveValue, SaveDocument document)
        {
            SaveObject saveObject = saveValue as SaveObject;
            if(saveObject == null) return;

            // load inventory items
            SaveObject saveItems = saveObject[SaveTag.Items] as SaveObject;
            if(saveItems != null)
                foreach(var i in saveItems)
                {
                    // Saved ids that no longer match a configured item are skipped.
                    InventoryItemData data = _data.FindItem(i.Key);
                    ItemType item;
                    if(data != null && _items.TryGetValue(data, out item))
                        item.Load(i.Value, document);
                }

            // load notifications
            SaveArray saveNotify = saveObject[SaveTag.Notify] as SaveArray;
            if(saveNotify != null)
                foreach(SaveValue saveId in saveNotify)
                {
                    // The loaded ids are added to the current set rather than replacing it, and
                    // NotifyChanged is not raised.
                    InventoryItemData data = _data.FindItem((string)saveId);
                    if(data != null)
                        _notify.Add(data);
                }
        }

        #endregion
    }
}
