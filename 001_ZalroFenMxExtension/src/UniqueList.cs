/*
 * Wraps a List<T> and, when built as unique (the default), keeps duplicates out: Add and AddRange
 * skip them silently, while Insert and the indexer setter throw ItemNotUniqueException. Insert,
 * Add, RemoveAt and Remove raise ItemAdded or ItemRemoved with a ListItemEventArgs; only Insert
 * supplies a position, and the others report index -1. AddRange, Clear and the indexer setter
 * change the list without raising any event. Duplicates are judged by List<T>.Contains and
 * IndexOf.
 */
using System;
using System.Collections.Generic;

namespace ZalroFen.MxExtension
{
	/// <summary>
	/// A list that uniquely tracks items and raises events for changes.
	/// </summary>
	public class UniqueList<T> : IList<T>, System.Collections.ICollection, IListEvents<T>
	{
		private List<T> _List;
		/// <summary>
		/// Set once by the constructor; no member changes it afterwards.
		/// </summary>
		private bool _Unique;

		public UniqueList()
			: this(true)
		{
		}

		public UniqueList(bool unique)
		{
			_Unique = unique;
			_List = new List<T>();
		}

		/// <summary>
		/// In unique mode each value is checked against the list as it grows, so adding [a, a, b]
		/// to an empty list stores a and b; otherwise the whole sequence is appended as is. No
		/// ItemAdded is raised either way.
		/// </summary>
		public void AddRange(IEnumerable<T> values)
		{
			if (_Unique)
			{
				foreach (T t in values)
				{
					if (!List.Contains(t))
						List.Add(t);
				}
			}
			else
				List.AddRange(values);
		}

		#region IList<T> Members

		public T this[int index]
		{
			get
			{
				return List[index];
			}
			set
			{
				// Any existing occurrence counts, including the one already at index, so writing
				// the same value back to its own slot throws in unique mode.
				if (_Unique && List.IndexOf(value) >= 0)
					throw new ItemNotUniqueException();

				List[index] = value;
			}
		}

		public bool Unique
		{
			get
			{
				return _Unique;
			}
		}

		protected List<T> List
		{
			get
			{
				return _List;
			}
		}

		public int IndexOf(T item)
		{
			return List.IndexOf(item);
		}

		public void Insert(int index, T item)
		{
			if (_Unique && List.Contains(item))
				throw new ItemNotUniqueException();

			List.Insert(index, item);
			OnItemAdded(new ListItemEventArgs<T>(item, index));
		}

		public void RemoveAt(int index)
		{
			// The item is read before removal so the event can report it; an out-of-range index
			// throws here before anything changes.
			T item = List[index];
			List.RemoveAt(index);
			OnItemRemoved(new ListItemEventArgs<T>(item));
		}

		#endregion

		#region ICollection<T> Members

		public void Add(T item)
		{
			// A duplicate in unique mode is dropped with no exception and no event.
			if (!_Unique || !List.Contains(item))
			{
				List.Add(item);
				OnItemAdded(new ListItemEventArgs<T>(item));
			}
		}

		public void Clear()
		{
			// Removed items are not reported through ItemRemoved.
			List.Clear();
		}

		public bool Contains(T item)
		{
			return List.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			List.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return List.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(T item)
		{
			// Only the first matching item is removed, and the event fires only when something was
			// removed.
			if (List.Remove(item))
			{
				OnItemRemoved(new ListItemEventArgs<T>(item));
				return true;
			}
			else
				return false;
		}

		#endregion

		#region IEnumerable<T> Members

		public IEnumerator<T> GetEnumerator()
		{
			return List.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return List.GetEnumerator();
		}
		#endregion

		#region ICollection Members

		void System.Collections.ICollection.CopyTo(Array array, int index)
		{
			((System.Collections.ICollection) List).CopyTo(array, index);
		}

		int System.Collections.ICollection.Count
		{
			get
			{
				return List.Count;
			}
		}

		bool System.Collections.ICollection.IsSynchronized
		{
			get
			{
				return false;
			}
		}

		object System.Collections.ICollection.SyncRoot
		{
			get
			{
				// The list instance itself serves as the lock object.
				return this;
			}
		}

		#endregion

		#region IListEvents Members

		private ListItemEventHandler<T> ItemAddedEvent;
		public event ListItemEventHandler<T> ItemAdded
		{
			// Synchronized accessors lock on this instance while handlers are added or removed.
			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				ItemAddedEvent += value;
			}

			[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				ItemAddedEvent -= value;
			}
		}

		protected virtual void OnItemAdded(ListItemEventArgs<T> e)
		{
			// With no handlers attached the delegate is null and nothing is raised; subclasses may
			// override to react to additions.
			if (ItemAddedEvent != null)
				ItemAddedEvent(this, e);
		}

		private ListItemEventHandler<T> ItemRemovedEvent;
		public event ListItemEventHandler<T> ItemRemoved
		{
			
				[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				ItemRemovedEvent += value;
			}
				[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				ItemRemovedEvent -= value;
			}
		}

		protected virtual void OnItemRemoved(ListItemEventArgs<T> e)
		{
			if (ItemRemovedEvent != null)
				ItemRemovedEvent(this, e);
		}



		#endregion

	}

	/// <summary>
	/// Event arguments for a list item changed event.
	/// </summary>
	

	public class ListItemEventArgs<T> : EventArgs
	{
		/// <summary>
		/// -1 marks arguments built without a position.
		/// </summary>
		private T _Item;
		private int _Index;

		/// <summary>
		/// Creates the event arguments.
		/// </summary>
		/// <param name="item">The item.</param>
		public ListItemEventArgs(T item)
			: this(item, -1)
		{
		}

		/// <summary>
		/// Creates the event arguments with an index.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="index">The index.</param>
		public ListItemEventArgs(T item, int index)
		{
			_Item = item;
			_Index = index;
		}

		/// <summary>
		/// The index of the item.
		/// </summary>
		public int Index
		{
			get { return _Index; }
		}

		/// <summary>
		/// The item.
		/// </summary>
		public T Item
		{
			get { return _Item; }
		}
	}

	/// <summary>
	/// Exception raised when an item is attempted to be added to a unique list.
	/// </summary>
	public class ItemNotUniqueException : Exception
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ItemNotUniqueException()
		{

		}
	}

}
