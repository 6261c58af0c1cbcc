/*
 * Reads and writes word lists as PageDataList objects in several text formats and imports entries
 * from PDIC dictionaries. Each loader fills pages of pagesize slots in file order and adds a page
 * once it is full. A final partial page is added only when something was written into it. The
 * static count_words and words_toread let other code follow progress, with words_toread staying -1
 * when the total is unknown. The savers write pages up to the last non-empty word. The text
 * loaders return null, and the savers return false, when any exception is raised inside them.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace tangooboera_.Database
{
    public class Parser
    {
		/// <summary>
		/// Reset by each loader and raised once for each word read.
		/// </summary>
		static int count_words = 0;
        static int words_toread = -1;
		public static int CountWords {get {return count_words;}}
		public static int WordsToRead {get {return words_toread;}}

		/// <summary>
		/// Backslash is escaped before comma, so the backslash added by the comma escape is not
		/// escaped again; decode_escape undoes the two in reverse order. For example, a,b becomes
		/// a\2cb.
		/// </summary>
		static string encode_escape (string old)
		{
			// Null passes through unchanged, and the caller's WriteLine prints nothing for it.
			if ( old == null )
				return old;
			string str = old.Replace ("\\","\\5c");
			str = str.Replace (",","\\2c");
			return str;
		}

		static string decode_escape (string old)
		{
			string str = old.Replace ("\\2c",",");
			str = str.Replace ("\\5c","\\");
			return str;
		}

		/// <summary>
		/// testcount付きorz形式でロード
		/// </summary>
		public static PageDataList LoadFromORZ (string filename, int pagesize)
		{
			PageDataList pagedatalist = new PageDataList(pagesize, 0);
			string line, word, answer, history;
            count_words = 0;
            words_toread = -1;
            int i, n;
			string[] tags;
            StreamReader sr = null;
            PageData pd = null; 
            bool eof = false;

			try
			{
                //ここでは日本語はSHIFT-JIS
                sr = new StreamReader(filename, Encoding.GetEncoding(932));

				// Each block is a line holding the page's test count, read with int.Parse,
				// followed by pagesize entry lines. A header that is not an integer raises an
				// exception, and the method then returns null.
				while ( (line = sr.ReadLine()) != null )
				{
					n = int.Parse(line);
					pd = new PageData(pagesize, n);

                    for ( int a = 0 ; a < pagesize ; a++ )
                    {
                        line = sr.ReadLine();
                        if ( line == null )
                        {
                            eof = true;
							break;
                        }

						// Fields are split on raw commas, which is why commas inside values are
						// stored escaped; each field is then trimmed of spaces and tabs and
						// unescaped.
						tags = line.Split (',');
						for ( i = 0 ; i < tags.Length ; i++)
						{
							tags[i] = tags[i].TrimStart(' ','\t');
							tags[i] = tags[i].TrimEnd(' ','\t');
							tags[i] = decode_escape (tags[i]);
						}

						// A line with fewer than two fields leaves its slot empty. A third field
						// becomes the history, and any further fields are ignored.
						if ( tags.Length >= 2 )
						{
							count_words++;
							word = tags[0];
							answer = tags[1];
							if ( tags.Length == 2 )
								history = "";
							else
								history = tags[2];
							
							pd.SetWord (a, word);
							pd.SetAnswer (a, answer);
							pd.SetHistory (a, history);
						}
					}
					// Running out of lines inside a page ends reading, and that partial page is
					// added below only if one of its slots was set. When the file ends right after
					// a full page, the header read returns null and pd is already null.
					if ( eof )
						break;
					pagedatalist.Add (pd);
					pd = null;
				}
				if ( pd != null && pd.Count > 0 )
					pagedatalist.Add (pd);
				sr.Close();
			}
			catch
			{
				if ( sr != null ) sr.Close();
				return null;
			}
        
			return pagedatalist;
		}

		public static bool SaveAsORZ (string filename, PageDataList pageDataList, int pagesize)
		{
			StreamWriter sw;

			try
			{
				//一応明確化する
				sw = new StreamWriter(filename, false, Encoding.UTF8);
				// Pages before the last non-empty one are written in full, empty slots included,
				// while the last page stops at its last non-empty word. With pagesize 10, page 1
				// and word 3, page 0 gets 10 lines and page 1 gets 3, and each page is headed by
				// its test count.
				int page = pageDataList.LastPageWritten;
				int word = page >= 0 ? pageDataList[page].LastCountWritten : 0;
				if ( page == -1 )
				{
					//何一つ書き込まれていない
					sw.WriteLine ("{0}", 0);
				}
				for ( int i = 0 ; i <= page ; i++ )
				{
					PageData pd = pageDataList[i];
					sw.WriteLine ("{0}", pd.TestCount);

					for ( int a =0 ; a < pagesize ; a++ )
					{
						if ( i == page && a == word )
							break;
						sw.WriteLine ("{0},{1},{2}", encode_escape(pd[a].Word), encode_escape(pd[a].Answer), encode_escape(pd[a].History));
					}
				}

				sw.Close();
			}
			catch
			{
				return false;
			}
        
			return true;
		}

        /// <summary>
        /// Group 1 holds a quoted field's content, whose doubled quotes stand for one, and group 2
        /// an unquoted field.
        /// </summary>
        private static string m2string (Match m)
        {
            // An empty quoted field also falls through to group 2, which is empty too, so both
            // forms yield an empty string.
            if ( m.Groups[1].Value != "" )
                return m.Groups[1].Value.Replace("\"\"", "\"");
            else
                return m.Groups[2].Value;
        }

        /// <summary>
        /// CSV形式でロード
        /// </summary>
        public static PageDataList LoadFromCSV (string filename, int pagesize) 
        {
            PageDataList pagedatalist = new PageDataList(pagesize, 0);
            count_words = 0;
			words_toread = -1;

			try
			{
                //CSVファイルの日本語エンコーディングはSHIFT-JIS。
                StreamReader sr = new StreamReader (filename, Encoding.GetEncoding(932));
                string line;

                //” で包まれている物のキャプチャと，
                //そうでないものをキャプチャする正規表現

                string r = "\"((?:[^\"]|\"\")*)\",?|([^,]*),?";
                Regex re = new Regex(r);
                string word, answer, history;

                PageData pd = null;
                bool eof = false;
                while ( true ) 
                {
                    pd = new PageData(pagesize, 0);
                    for ( int i = 0 ; i < pagesize ; i++ )
                    {
                        line = sr.ReadLine();
                        if ( line == null )
                        {
                            eof = true;
                            break;
                        }
                        
                        MatchCollection mc = re.Matches(line);

                        // Only the first two fields are used, as word and answer; the history is
                        // always empty.
                        if ( mc.Count >= 2 )
                        {
                            word = m2string (mc[0]);
                            answer = m2string (mc[1]);

                            history = "";
                            pd.SetWord     (i, word);
                            pd.SetAnswer   (i, answer);
                            count_words++;
                            pd.SetHistory  (i, history);
                        }
                    }
                    if ( eof )
                        break;
                    pagedatalist.Add(pd);
                    pd = null;
                }
                if ( pd != null && pd.Count > 0 )
                    pagedatalist.Add(pd);
                sr.Close();
			}
			catch
			{
				return null;
			}

			return pagedatalist;
		}

        public static bool SaveAsCSV (string filename, PageDataList pageDataList, int pagesize)
        {
            StreamWriter sw = null;
			try
			{
				//一応明確化する
				sw = new StreamWriter(filename, false, Encoding.UTF8);

				// Uses the same page and slot range as SaveAsORZ, but writes no test count lines
				// and leaves out the history.
				int page = pageDataList.LastPageWritten;
				int word = page >= 0 ? pageDataList[page].LastCountWritten : 0;
				if ( page == -1 )
				{
					//何一つ書き込まれていない
					sw.WriteLine ("{0}", 0);
				}
				for ( int i = 0 ; i <= page ; i++ )
				{
					PageData pd = pageDataList[i];

					for ( int a =0 ; a < pagesize ; a++ )
					{
						if ( i == page && a == word )
							break;
                        
                        //CSVフォーマット調整
                        string w_word = pd[a].Word.Replace("\"", "\"\"");
                        string w_answer = pd[a].Answer.Replace("\"", "\"\"");
						sw.WriteLine ("\"{0}\",\"{1}\"", w_word, w_answer);
					}
				}

				sw.Close();
			}
			catch
			{
				if ( sw != null ) sw.Close();
				return false;
			}
        
            return true;
        }


		/// <summary>
		/// pdicファイルを解析する。
		/// </summary>
		/// <param name="filename">pdicファイル名</param>
		/// <param name="pagesize">一ページサイズ</param>
		/// <param name="learnoff">trueならLearnOffフラグをたてているものだけを読み込む</param>
		public static PageDataList ImportFromPDIC (string filename, int pagesize, bool learnoff, ref bool stopprocess)
		{
            PageDataList pagedatalist = new PageDataList(pagesize, 0);
			PDICReader reader = new PDICReader (filename);
			PageData page = new PageData(pagesize, 0);
			int n = 0;
			count_words = 0;
			// The dictionary's word total, used for progress. count_words below counts every entry
			// read, including those the learnoff filter skips.
			words_toread = (int) reader.Words;

            foreach ( PDICReader.WordEntity word in reader )
            {
				// stopprocess is checked before each entry, so setting it through the reference
				// abandons the import: the reader is disposed and null is returned.
				if ( stopprocess )
				{
					reader.Dispose();
					return null;
				}
				
				count_words++;
				
				// With learnoff false every entry is taken; with it true, only entries whose
				// attribute has the LearnOff bit set.
				if ( !learnoff || (word.Attribute & PDICReader.WordAttributeEnum.LearnOff) == PDICReader.WordAttributeEnum.LearnOff )
				{
					page.SetWord(n, word.Keyword);
					page.SetAnswer(n, word.Translation);
					page.SetHistory(n, "");
					n++;
					// Slots are filled densely, so with pagesize 3, seven accepted entries give
					// pages of 3, 3 and 1.
					if ( n == pagesize )
					{
						n = 0;
						pagedatalist.Add(page);
						page = new PageData(pagesize, 0);
					}
				}
            }
			if ( n > 0 )
				pagedatalist.Add(page);
			
			// There is no catch in this method, so an exception from the reader reaches the
			// caller.
			reader.Dispose();
            return pagedatalist;
		}


        /// <summary>
        /// PDIC一行テキスト形式でロード
        /// </summary>
        public static PageDataList ImportFromPDICOneLine (string filename, int pagesize) 
        {
            PageDataList pagedatalist = new PageDataList(pagesize, 0);
            count_words = 0;
			words_toread = -1;

			try
			{
                StreamReader sr = new StreamReader (filename, Encoding.GetEncoding(932));
                string line;

                string word, answer, history;

                PageData pd = null;
                bool eof = false;
                while ( true ) 
                {
                    pd = new PageData(pagesize, 0);
                    for ( int i = 0 ; i < pagesize ; i++ )
                    {
                        line = sr.ReadLine();
                        if ( line == null )
                        {
                            eof = true;
                            break;
                        }
                        
                        // The word is everything before the first " /// ", and the answer runs
                        // from just after those five characters to the next " / " or the line end.
                        // In apple /// fruit / extra, word_end is 5, the answer starts at 10 and
                        // stops at 15, giving fruit.
                        int word_end = line.IndexOf(" /// ");
                        // A line without the separator, a blank one among them, leaves its slot empty.
                        if ( word_end == -1 )
                            continue;
                        int trans_end = line.IndexOf(" / ", word_end+5);

                        word = line.Substring(0, word_end);
                        if ( trans_end != -1 )
                            answer = line.Substring(word_end+5, trans_end-(word_end+5));
                        else
                            answer = line.Substring(word_end+5);

                        history = "";

                        pd.SetWord     (i, word);
                        pd.SetAnswer   (i, answer);
                        pd.SetHistory  (i, history);
                        count_words++;
                    }
                    if ( eof )
                        break;
                    pagedatalist.Add(pd);
                    pd = null;
                }
                if ( pd != null && pd.Count > 0 )
                    pagedatalist.Add(pd);
                sr.Close();
			}
			catch
			{
				return null;
			}

			return pagedatalist;
		}

    }
}
