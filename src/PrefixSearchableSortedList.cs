/*
 * Keeps a sorted dictionary of string keys in which every proper prefix of an added key is also
 * stored, mapped to a shared placeholder object, so keys that share a prefix sit right after that
 * prefix's own entry. Insertions raise an event with the new index, and removals raise one before
 * each deletion. Handles subscribe to these events to keep their position, and step through the
 * real words under a prefix, skipping placeholders.
 */
using System;
using System.Collections;

namespace tangooboera_
{
	public class PrefixSearchableSortedList
	{
		private class Tag
		{

		}

		private Tag tag = new Tag();

		/// <summary>
		/// Raised with the index of an entry just inserted or about to be removed; each live handle
		/// subscribes to both.
		/// </summary>
		private event IndexHandleImpl.EventHandler AddEvent = null;
		private event IndexHandleImpl.EventHandler RemoveEvent = null;

		private System.Collections.SortedList list = new System.Collections.SortedList();

		public PrefixSearchableSortedList()
		{
		}

		private void AddAndRaise(string key, object val)
		{
			list.Add(key, val);
			if (AddEvent != null)
			{
				int index = list.IndexOfKey(key);
				AddEvent(index);
			}
		}

		/// <summary>
		/// Example: Add("cat",1) on an empty list stores "c" and "ca" as placeholders, then "cat"
		/// at index 2; an existing real value under key is kept unchanged.
		/// </summary>
		public void Add(string key, object val)
		{
			for (int i = 1; i < key.Length; i++)
			{
				string s = key.Substring(0, i);
				if (!list.ContainsKey(s))
				{
					AddAndRaise(s, tag);
				}
			}
			if (!list.ContainsKey(key))
			{
				AddAndRaise(key, val);
			}
			else if (list[key] is Tag)
			{
				// Turning a placeholder into a real word keeps its sorted position, so no event is
				// raised.
				list.Remove(key);
				list.Add(key, val);
			}
		}

		/// <summary>
		/// Cursor whose index is -1 at head, list.Count at tail, or otherwise on a real word
		/// starting with key.
		/// </summary>
		private class IndexHandleImpl : IndexHandle, ICloneable, IDisposable
		{
			public delegate void EventHandler(int index);

			public string Key
			{
				get { return key; }
			}

			public string FullKey
			{
				get
				{
					if (index == -1 || index >= list.Count) return string.Empty;
					if (list.GetByIndex(index) == tag) return string.Empty;
					return (string)list.GetKey(index);
				}
			}

			public object Value
			{
				get
				{
					if (index == -1) return null;
					if (list.Count <= index) return null;
					object ret = list.GetByIndex(index);
					if (ret == tag) return null;
					return ret;
				}
			}

			public override string ToString()
			{
				return string.Format("{0}, {1}", key, index);
			}

			public bool Head
			{
				get
				{
					return index < 0;
				}
			}

			public bool Tail
			{
				get
				{
					return index >= list.Count;
				}
			}

			/// <summary>
			/// From the tail it first finds the last match by walking a clone forward, then scans
			/// backward skipping placeholders; leaving the prefix range parks it at head.
			/// </summary>
			public bool Prev()
			{
				if (!list.Contains(key))
				{
					return false;
				}
				else if (index >= list.Count)
				{
					index = list.IndexOfKey(key);
					IndexHandleImpl tmp = (IndexHandleImpl)this.Clone();
					while (!tmp.Tail)
					{
						index = tmp.index;
						tmp.Next();
					}
					tmp.Dispose();
				}
				else
				{
					index--;
				}
				while (0 <= index)
				{
					string s = (string)list.GetKey(index);
					if (s.Length < key.Length || s.Substring(0, key.Length) != key)
					{
						index = -1;
						return false;
					}
					if (list.GetByIndex(index) is Tag)
					{
						index--;
					}
					else
					{
						return true;
					}
				}
				if (index < 0) index = -1;
				return false;
			}

			/// <summary>
			/// From head it starts at key's own entry, which exists as a word or placeholder, and
			/// sorting keeps every extension of key right after it; with c, ca, car, cat, a handle
			/// on "ca" lands on index 2, "car".
			/// </summary>
			public bool Next()
			{
				if (!list.Contains(key))
				{
					return false;
				}
				if (index < 0)
				{
					index = list.IndexOfKey(key);
				}
				else
				{
					index++;
				}
				while (list.Count > index)
				{
					string s = (string)list.GetKey(index);
					if (s.Length < key.Length || s.Substring(0, key.Length) != key)
					{
						index = list.Count;
						return false;
					}
					if (list.GetByIndex(index) is Tag)
					{
						index++;
					}
					else
					{
						return true;
					}
				}
				if (index < list.Count) index = list.Count;
				return false;
			}

			public object Clone()
			{
				return new IndexHandleImpl(container, list, tag, index, key);
			}

			private PrefixSearchableSortedList container;
			private System.Collections.SortedList list;
			public int index;
			private Tag tag;
			public string key;

			public IndexHandleImpl(PrefixSearchableSortedList container, System.Collections.SortedList list, Tag tag, int index, string key)
			{
				this.index = index;
				this.key = key;
				this.container = container;
				this.list = list;
				this.tag = tag;
				container.AddEvent += new EventHandler(AddElement);
				container.RemoveEvent += new EventHandler(RemoveElement);
			}

			/// <summary>
			/// Detaches the handle from the container's events so later inserts and removals no
			/// longer move it.
			/// </summary>
			public void Dispose()
			{
				container.AddEvent -= new EventHandler(AddElement);
				container.RemoveEvent -= new EventHandler(RemoveElement);
			}

			/// <summary>
			/// An insertion at or before the position shifts the current entry down one slot.
			/// </summary>
			public void AddElement(int added_id)
			{
				if (added_id <= index) index++;
			}

			/// <summary>
			/// If the entry at index itself is removed, index is unchanged and so points at its
			/// successor.
			/// </summary>
			public void RemoveElement(int to_remove_id)
			{
				if (to_remove_id < index) index--;
			}
		}

		public IndexHandle FirstIndexOfKey(string key)
		{
			return new IndexHandleImpl(this, list, tag, -1, key);
		}

		public IndexHandle LastIndexOfKey(string key)
		{
			return new IndexHandleImpl(this, list, tag, list.Count, key);
		}

		private void RaiseAndRemove(int index)
		{
			RemoveEvent(index);
			list.RemoveAt(index);
		}

		private void RemoveRecursive(int index)
		{
			RaiseAndRemove(index);
			// The entry that followed the removed one now stands at index.
			string next = index < list.Count ? (string)list.GetKey(index) : string.Empty;
			index--;
			// Placeholders just above the removed entry are dropped too, down to the nearest real
			// word or to a prefix that the following entry still needs.
			while (0 <= index && list.GetByIndex(index) is Tag && !next.StartsWith((string)list.GetKey(index), StringComparison.Ordinal))
			{
				RaiseAndRemove(index);
				index--;
			}
		}

		/// <summary>
		/// A missing key gives index -1, so the handle is at head and RemoveAt does nothing;
		/// placeholders are not removed this way.
		/// </summary>
		public void Remove(string key)
		{
			object val = list[key];
			if (val is Tag) return;
			IndexHandleImpl ih = new IndexHandleImpl(this, list, tag, list.IndexOfKey(key), key);
			this.RemoveAt(ih);
			ih.Dispose();
		}

		/// <summary>
		/// A word that other keys extend becomes a placeholder; otherwise it is deleted with
		/// placeholder prefixes left unneeded above it.
		/// </summary>
		public void RemoveAt(IndexHandle ih)
		{
			if (!(ih is IndexHandleImpl)) throw new Exception();
			if (ih.Head || ih.Tail) return;

			IndexHandleImpl ihi = (IndexHandleImpl)ih;
			if (ihi.index == list.Count - 1) // 一番下
			{
				RemoveRecursive(ihi.index);
				return;
			}
			string key = (string)list.GetKey(ihi.index);
			string s = (string)list.GetKey(ihi.index + 1);
			if (key.Length >= s.Length) // クリアしてないから一番下といっても良い
			{
				RemoveRecursive(ihi.index);
				return;
			}
			s = s.Substring(0, key.Length);
			if (s == key) // 目当てのキーを消そうとしたら、子供がいた
			{
				list[key] = tag;
				return;
			}
			// 単語のリストから消そうとしたら、部分文字列を発見
			RemoveRecursive(ihi.index);
		}

		public bool Contains(string key)
		{
			return this.ContainsKey(key);
		}

		/// <summary>
		/// True only for real words, not for stored prefixes.
		/// </summary>
		public bool ContainsKey(string key)
		{
			return list.ContainsKey(key) && !(list[key] is Tag);
		}

		/// <summary>
		/// Returns the raw stored value, so a stored prefix yields the internal placeholder object
		/// and an absent key yields null.
		/// </summary>
		public object this[object key]
		{
			get
			{
				if (list.ContainsKey(key))
				{
					return list[key];
				}
				return null;
			}
		}

		public void PrintDebug()
		{
			foreach (DictionaryEntry de in list)
			{
				Console.WriteLine("{0},{1}", de.Key, de.Value);
			}
		}
	}
}
