/*
 * Unit tests for the prefix index and the page list that feeds it. PrefixSearchableSortedList
 * gives out IndexHandle cursors that start just outside the words sharing a prefix and step
 * through them with Next and Prev. PageDataList keeps such an index in step with SetWord, and it
 * tracks how far its pages are written.
 */
using System;
using System.Collections;
using Xunit;

using tangooboera_.Database;

namespace tangooboera_.Tests
{
	public class IndexTests
	{
		[Fact]
		public void NextAndPrevWalkTheWordsOfAPrefixSkippingPlaceholders()
		{
			PrefixSearchableSortedList list = new PrefixSearchableSortedList();
			list.Add("card", 1);
			list.Add("cat", 2);
			list.Add("catalog", 3);
			list.Add("dog", 4);
			// The handle starts before the first match, so the first Next lands on "card". "dog"
			// lies outside "ca" and is never reached.
			IndexHandle h = list.FirstIndexOfKey("ca");
			Assert.True(h.Next());
			Assert.Equal(1, h.Value);
			h.Next();
			Assert.Equal(2, h.Value);
			h.Next();
			Assert.Equal(3, h.Value);
			// Past "catalog", Next returns false and leaves the handle at Tail.
			Assert.False(h.Next());
			Assert.True(h.Tail);

			// LastIndexOfKey mirrors this: the handle starts after the last match, so Prev lands
			// on "catalog" first.
			IndexHandle t = list.LastIndexOfKey("ca");
			Assert.True(t.Prev());
			Assert.Equal(3, t.Value);
			t.Prev();
			t.Prev();
			Assert.Equal(1, t.Value);
			Assert.False(t.Prev());
			Assert.True(t.Head);
			// A prefix that no word has gives a handle whose very first Next fails.
			Assert.False(list.FirstIndexOfKey("x").Next());
		}

		[Fact]
		public void RemoveKeepsThePrefixesThatOtherWordsNeed()
		{
			PrefixSearchableSortedList list = new PrefixSearchableSortedList();
			list.Add("cab", 0);
			list.Add("cat", 1);
			list.Add("catalog", 2);
			list.Add("cow", 3);
			list.Remove("cat");
			Assert.False(list.ContainsKey("cat"));
			// With "cat" removed, a search on "cat" still reaches "catalog", value 2.
			IndexHandle h = list.FirstIndexOfKey("cat");
			Assert.True(h.Next());
			Assert.Equal(2, h.Value);
			list.Remove("cab");
			Assert.True(list.FirstIndexOfKey("ca").Next());

			h = list.FirstIndexOfKey("c");
			h.Next();
			// RemoveAt takes the word under the handle. That is "catalog", because it is the first
			// word under "c" once "cab" and "cat" are gone.
			list.RemoveAt(h);
			Assert.False(list.ContainsKey("catalog"));
			list.Remove("cow");
			Assert.False(list.FirstIndexOfKey("c").Next());
		}

		[Fact]
		public void HandlesKeepTheirPlaceAcrossAddAndRemove()
		{
			PrefixSearchableSortedList list = new PrefixSearchableSortedList();
			list.Add("b", 1);
			list.Add("d", 2);
			// The handle is taken on "d" before words are added and removed around it, and its
			// Value must still read 2.
			IndexHandle h = list.FirstIndexOfKey("d");
			h.Next();
			list.Add("a", 0);
			list.Add("c", 3);
			Assert.Equal(2, h.Value);
			list.Remove("b");
			Assert.Equal(2, h.Value);
		}

		[Fact]
		public void SetWordKeepsTheSharedIndexInStep()
		{
			PageDataList list = new PageDataList(50, 2);
			list[1].SetWord(3, "apple");
			IndexHandle head, tail;
			list.GetRetriever("app", out head, out tail);
			Assert.True(head.Next());
			// Each hit's Value is a SortedList of WordPosition entries, here the single place page
			// 1, cell 3.
			WordPosition wp = (WordPosition)((SortedList)head.Value).GetByIndex(0);
			Assert.Equal(1, wp.page);
			Assert.Equal(3, wp.cell_no);

			// Overwriting the cell must drop "apple" from the index as well as add "banana".
			list[1].SetWord(3, "banana");
			list.GetRetriever("app", out head, out tail);
			Assert.False(head.Next());
			list.GetRetriever("ban", out head, out tail);
			Assert.True(head.Next());
		}

		[Fact]
		public void LastWrittenCountsUpToTheLastWord()
		{
			PageDataList list = new PageDataList(4, 3);
			Assert.Equal(-1, list.LastPageWritten);
			list[0].SetWord(0, "y");
			list[1].SetWord(2, "x");
			// LastCountWritten is one past the last written cell, so cell 2 gives 3.
			Assert.Equal(3, list[1].LastCountWritten);
			Assert.Equal(1, list.LastPageWritten);
			// Clearing that word leaves page 1 with nothing, so its count falls to 0 and
			// LastPageWritten drops back to page 0.
			list[1].SetWord(2, "");
			Assert.Equal(0, list[1].LastCountWritten);
			Assert.Equal(0, list.LastPageWritten);
		}
	}
}
