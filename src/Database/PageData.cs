/*
 * Holds one page of a word list as three parallel arrays of words, answers and histories, indexed
 * by slot. The setters record the highest slot written in count, and Count reports it as a length,
 * while LastCountWritten instead looks for the last non-empty word. When a shared key_to_pages
 * index is attached, SetWord keeps it in step by moving the slot's position from the old word's
 * entry to the new word's. Readers get copies, either cloned arrays or a fresh Data per slot.
 */
using System;
using System.Collections;

namespace tangooboera_.Database
{
	/// <summary>
    /// 単語の位置（ページとセル番号）を表わす構造体。
	/// </summary>
    public struct WordPosition
    {
        public int page;
        public int cell_no;

        public WordPosition (int page, int cell_no)
        {
            this.page = page;
            this.cell_no = cell_no;
        }
    }

	/// <summary>
	/// 1ページ分の単語、日訳、履歴を保持するクラス。
	/// </summary>
    public class PageData
    {
        private string [] words;
        private string [] answers;
        private string [] histories;
        /// <summary>
        /// Highest slot index passed to any setter, or -1 after Clear; only Clear ever lowers it.
        /// </summary>
        private int count;
        private int testcount;

        public int page_no;

        public int LastCountWritten
        {
            get
            {
                // Scans from the end for the last slot whose word is neither empty nor null; with
                // words at slots 0 and 4 of 10 it returns 5, and it returns 0 when every word is
                // empty.
                int i=words.Length-1;
                for ( ; i >= 0 ; i--)
                    if ( words[i] != "" && words[i] != null )
                        break;
                return i+1;
            }
        }

        public string[] Keywords
        {
            // Returns a copy, so changes to the result reach neither the page nor the index.
            get { return (string[])words.Clone(); }
        }

        public string[] Answers
        {
            get { return (string[])answers.Clone(); }
        }

        public int TestCount
        {
            get { return testcount; }
        }

        /// <summary>
        /// Shared with the owning PageDataList; while it is null, SetWord changes only the array.
        /// </summary>
        public PrefixSearchableSortedList key_to_pages = null;

        public PageData (int length)
        {
            words = new string[length];
            answers = new string[length];
            histories = new string[length];
            testcount = 0;
            // PageDataList.Init and Add overwrite this with the page's position in the list.
            page_no = -1;
            this.Clear(true);
        }

        public PageData (int length, int testcount)
        {
            words = new string[length];
            answers = new string[length];
            histories = new string[length];
            this.testcount = testcount;
            this.Clear(true);
        }

        public int Count
        {
            // Gives count plus one: 0 for a page with no setter calls, and 5 after a write to slot
            // 4 even if the slots below it are empty.
            get { return count + 1; }
        }

        public void Clear(bool clear_history)
        {
            for (int i = 0; i < words.Length ; i++ )
            {
                // Words and answers are always blanked, and histories only when clear_history is
                // true. The arrays are written directly rather than through SetWord, so
                // key_to_pages is left as it was.
                if ( clear_history )
                    words[i] = answers[i] = histories[i] = "";
                else
                    words[i] = answers[i] = "";
            }
            count = -1;
        }

        public void SetWord (int index, string word)
        {
            // Returning early also skips the count update, so writing the word a slot already
            // holds does not extend Count.
            if ( words[index] == word )
                return;

            if ( key_to_pages != null )
            {
                // The key is the slot's global number: on page 2 with 10 slots per page, slot 3
                // gives 23, so keys sort by page and then by slot.
                decimal key = page_no * words.Length + index;
                // Removes this slot from the old word's list, and removes the old word's entry
                // entirely once no slot uses it.
                if ( key_to_pages.ContainsKey(words[index]) )
                {
                    SortedList k2p = (SortedList) key_to_pages[words[index]];
                    if ( k2p.Contains(key) )
                    {
                        k2p.Remove(key);
                        if ( k2p.Count == 0 )
                            key_to_pages.Remove(words[index]);
                    }
                }
                // Empty and null words are not indexed. Any stale entry under this key is removed
                // first, so the Add below cannot meet a duplicate.
                if ( word != "" && word != null )
                {
                    SortedList k2p;
                    if ( key_to_pages.Contains(word) )
                        k2p = (SortedList) key_to_pages[word];
                    else
                    {
                        k2p = new SortedList();
                        key_to_pages.Add(word, k2p);
                    }
                    if ( k2p.Contains(key) )
                       k2p.Remove(key);
                    k2p.Add (key, new WordPosition(page_no, index));
                }
            }

            words[index] = word;
            if ( index > count )
                count = index;
        }

        public void SetAnswer (int index, string answer)
        {
			answers[index] = answer;
            if ( index > count )
                count = index;
		}

        public void SetHistory (int index, string history)
        {
			histories[index] = history;
            if ( index > count )
                count = index;
        }

        public class Data
        {
            public string Word, Answer, History;

			public Data (string word, string answer, string history)
            {
                Word = word;
                Answer = answer;
                History = history;
            }
        }


        public PageData.Data this [int index]
        {
            get
            {
                // The Data object is a snapshot; assigning its fields does not change the page.
                PageData.Data data = new PageData.Data(words[index], answers[index], histories[index]);
                return data;
            }
        }

    }
}
