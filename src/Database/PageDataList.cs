/*
 * Keeps pages in order and owns the PrefixSearchableSortedList that maps each word to a SortedList
 * of its positions, keyed by page times pagesize plus slot. Pages created by Init or passed to Add
 * receive their page_no and a reference to that shared index, so later SetWord calls keep it
 * current. GetRetriever asks the index for the first and last handles for a key.
 */
using System;
using System.Collections;

namespace tangooboera_.Database
{
    /// <summary>
    /// PageDataのArrayListである。GetRetrieverメソッドによって、与えられたwordの位置範囲を取得する。
    /// </summary>
    public class PageDataList
    {
        private int pagesize;
        private ArrayList list;
        private PrefixSearchableSortedList key_to_pages = null;  //キーから分解される前のlistの要素を検索するリスト

		
        /// <summary>
        /// Registers every slot of a page being added, empty words included, under the key page *
        /// pagesize + i; SortedList.Add throws if that key is already listed for the word.
        /// </summary>
        private void RegistPageDataToHash(int page, PageData data)
		{
            for ( int i = 0 ; i < data.Keywords.Length ; i++ )
            {
                string key = data.Keywords[i];
                SortedList k2p;
                if ( key_to_pages.Contains(key) )
                   k2p = (SortedList) key_to_pages[key];
                else
                {
                    k2p = new SortedList();
                    key_to_pages.Add(key, k2p);
                }

                decimal key_index = page * pagesize + i;
                k2p.Add (key_index, new WordPosition (page, i));
            }
		}

        public void GetRetriever(string key, out IndexHandle ih_head, out IndexHandle ih_tail)
        {
            ih_head = key_to_pages.FirstIndexOfKey(key);
            ih_tail = key_to_pages.LastIndexOfKey(key);
        }

		private void Init(int pagesize, int pages_start)
        {
            list = new ArrayList();
            this.pagesize = pagesize;
            key_to_pages = new PrefixSearchableSortedList();

            // The starting pages are empty, so nothing is put in the index for them.
            for (int i = 0 ; i < pages_start ; i++)
            {
				PageData pd = new PageData (pagesize);
                pd.page_no = i;
                pd.key_to_pages = key_to_pages;
                list.Add (pd);
            }
        }

        public PageDataList (int pagesize, int pages_start)
        {
            this.Init(pagesize, pages_start);
        }

        public PageDataList (int pagesize)
        {
            this.Init(pagesize, 1);
        }

        public int Count
        {
            get { return list.Count; }
        }

        public void Add (PageData data)
        {
			// Registration uses list.Count before the Add, which is the page number the page is
			// about to receive.
			RegistPageDataToHash(list.Count, data);
            data.page_no = list.Count;
            data.key_to_pages = key_to_pages;
            list.Add(data);
        }

        public PageData this[int index]
        {
            get
            {
                // An out-of-range index yields null on read and is ignored on write; the setter
                // updates neither page_no nor key_to_pages.
                if ( index >= 0 && list.Count > index )
                    return (PageData) list[index];
                else
                    return null;
            }
            set
            {
                if ( index >= 0 && list.Count > index )
                    list[index] = value;
            }
        }

        public int LastPageWritten
        {
            get
            {
                // Returns the index of the last page holding any non-empty word, or -1 when no
                // page does.
                int i=list.Count-1;
                for ( ; i >= 0 ; i--)
                    if ( ((PageData)list[i]).LastCountWritten > 0 )
                        break;
                return i;
            }
        }
    }
}
