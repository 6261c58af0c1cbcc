/*
 * A Windows Forms user control that shows one page of a word list in a SourceGrid2 grid as two
 * side-by-side blocks of number, word, answer and history columns, each block holding half a page.
 * The pages live in a PageDataList indexed by current_page. ReflectFromPageData copies a page into
 * the cells, and edits flow back through CustomCellBehavior into OnValueChanged, which writes the
 * word or answer into the current page. Word numbers map to cells through NoToRowColumn and
 * RowColumnToNo, which follow ArrangeMode and are shared by cursor movement, search highlighting
 * and edits. Files load on a background ThreadLoading whose result a timer polls, and searches
 * walk IndexHandle cursors over a key's positions, switching pages and blinking the found number
 * cell with a Hilighter.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

using SourceGrid2;
using SourceGrid2.Cells;
using SourceGrid2.Cells.Real;
using SourceGrid2.VisualModels;
using SourceGrid2.DataModels;
using SourceGrid2.BehaviorModels;

using tangooboera_.Database;

namespace tangooboera_
{
	/// <summary>
	/// Grid layout: row 0 holds the headers and column 0 is hidden at width 0. Rows 1 to PageSize/2
	/// each hold two words, one in columns 1-4 and one in columns 5-8, as number, word, answer and
	/// history.
	/// </summary>
	public class TableControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Default row height in pixels; the TableFont setter replaces it with the font height plus
		/// 3.
		/// </summary>
		const int HEIGHT_CELLS = 15;

		private SourceGrid2.Grid grid1;

		SourceGrid2.VisualModels.Common header;
		/// <summary>
		/// Also handed to each Hilighter as the look to restore when its blinking ends.
		/// </summary>
		SourceGrid2.VisualModels.Common number;
		/// <summary>
		/// Visual model for history cells; unlike the others it takes no font from TableFont.
		/// </summary>
		SourceGrid2.VisualModels.Common vmhistory;
		SourceGrid2.VisualModels.Common editable;
		/// <summary>
		/// Shared by every word and answer cell; its CallEvent flag mutes OnValueChanged while the
		/// control fills cells itself.
		/// </summary>
		CustomCellBehavior ccb;

		tangooboera_.Database.PageDataList pageDataList;

		/// <summary>
		/// Search cursors from SetRetriever: ih_head and ih_tail bound the index entries for
		/// keyCurrent, ih is the entry being walked, and index is the position inside its listCur.
		/// A failed search sets them to null, which makes RetrieveNext and RetrievePrev return at
		/// once.
		/// </summary>
		IndexHandle ih_head;
		IndexHandle ih_tail;
		IndexHandle ih;
		int index;

		System.ComponentModel.Container components = null;
		private System.Drawing.Font tableFont = null;
		private int width_header = 25;
		private int width_word = 145;
		private int width_answer = 165;
		private int width_history = 40;

		private int height_cells = HEIGHT_CELLS;

		private int history_length = 3;

		public TableControl()
		{
			InitializeComponent();
			// The timer polls the background load every 100 ms through EndLoading; it stays off
			// until LoadData enables it.
			timer.Interval = 100;
			timer.Tick += new EventHandler(this.EndLoading);
			pageDataList = new tangooboera_.Database.PageDataList( pagesize );
			// The splash screen's stop request reaches the loader thread through StopLoading.
			wps.StopLoading += new EventHandler(this.StopLoading);
			// Tab is removed from the grid's special keys, leaving the key to ProcessDialogKey,
			// which moves between word and answer cells.
			grid1.SpecialKeys = grid1.SpecialKeys & ~SourceGrid2.GridSpecialKeys.Tab;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && components!=null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.grid1 = new SourceGrid2.Grid();
			this.SuspendLayout();
			// 
			// grid1
			// 
			this.grid1.AutoSizeMinHeight = 10;
			this.grid1.AutoSizeMinWidth = 10;
			this.grid1.AutoStretchColumnsToFitWidth = false;
			this.grid1.AutoStretchRowsToFitHeight = false;
			this.grid1.ContextMenuStyle = SourceGrid2.ContextMenuStyle.None;
			this.grid1.CustomSort = false;
			this.grid1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grid1.GridToolTipActive = true;
			this.grid1.Location = new System.Drawing.Point(0, 0);
			this.grid1.Name = "grid1";
			this.grid1.Size = new System.Drawing.Size(1152, 470);
			this.grid1.SpecialKeys = SourceGrid2.GridSpecialKeys.Default;
			this.grid1.TabIndex = 0;
			this.grid1.Layout += new System.Windows.Forms.LayoutEventHandler(this.grid1_Layout);
			// 
			// TableControl
			// 
			this.Controls.Add(this.grid1);
			this.Name = "TableControl";
			this.Size = new System.Drawing.Size(1152, 470);
			this.ResumeLayout(false);
		}

		public int HistoryLength { get { return history_length; } }

		/// <summary>
		/// Chooses what Enter does in ProcessDialogKey: Yoko moves like Tab between word and
		/// answer, while Tate, the default, keeps the field and moves to the next word number.
		/// </summary>
		public enum EnterEnum
		{	Tate,
			Yoko,
		}

		private EnterEnum enter_arrange_mode = EnterEnum.Tate;

		public EnterEnum EE
		{	get { return enter_arrange_mode; }
			set
			{	if (enter_arrange_mode != value)
					enter_arrange_mode = value;
			}
		}

		public enum ArrangeModeEnum { Horz, Vert };
		private ArrangeModeEnum arrange_mode = ArrangeModeEnum.Horz;
		/// <summary>
		/// Switching mode re-lays the same page: in Horz, word n sits in row n/2+1 with even and
		/// odd numbers in alternating blocks; in Vert, the first PageSize/2 words fill the left
		/// block top to bottom and the rest fill the right block.
		/// </summary>
		public ArrangeModeEnum ArrangeMode
		{
			get { return arrange_mode; }
			set
			{
				if (arrange_mode != value)
				{
					ReflectToPageData();
					arrange_mode = value;
					ResumeContents();
				}
			}
		}

		public int TableWidth
		{
			// Column 0 adds nothing, so with the default widths this is (25+145+165+40)*2 = 750.
			// Hilight uses it to clamp scrolling.
			get { return (width_header + width_word + width_answer + width_history) * 2; }
		}

		public int TableHeight
		{
			get
			{
				if (grid1 == null) return 0;
				// Assumes every row, header included, is height_cells tall; with the defaults, 15
				// * 26 rows = 390.
				return height_cells * grid1.RowsCount;
			}
		}

		/// <summary>
		/// The width and height setters only repaint; new sizes reach the grid columns the next
		/// time CreateCells or ChangeCellSize runs.
		/// </summary>
		public int Width_Header
		{
			get { return width_header; }
			set
			{
				width_header = value;
				this.Invalidate();
			}
		}

		public int Width_Word
		{
			get { return width_word; }
			set
			{
				width_word = value;
				this.Invalidate();
			}
		}

		public int Width_Answer
		{
			get { return width_answer; }
			set
			{
				width_answer = value;
				this.Invalidate();
			}
		}

		public int Width_History
		{
			get { return width_history; }
			set
			{
				width_history = value;
				this.Invalidate();
			}
		}

		public int Height_Cells
		{
			get { return height_cells; }
			set
			{
				height_cells = value;
				this.Invalidate();
			}
		}

		public System.Drawing.Font TableFont
		{
			get { return tableFont; }
			set
			{
				// A null font is ignored and the current font stays.
				if( value==null ) return;

				ReflectToPageData();
				tableFont = value;
				// All sizes derive from the font: a font 12 pixels high gives rows of 15, a number
				// column of 22 (15*1.5 truncated), a word column of 132 and an answer column of
				// 154. The history width is left as it is.
				height_cells = (int)tableFont.GetHeight() + 3;
				width_header = (int)(height_cells *1.5);
				width_word = width_header * 6;
				width_answer = width_header * 7;

				ChangeCellSize();
				// CreateCells builds fresh visual models and cells, so the grid has to be refilled
				// afterwards by ResumeContents.
				CreateCells();
				header.Font = tableFont;
				number.Font = tableFont;
				editable.Font  = tableFont;
				grid1.Refresh();
				this.ResumeContents();
			}
		}

		/// <summary>
		/// Applies the current row height and column widths to the existing grid; column 0 stays
		/// hidden at width 0.
		/// </summary>
		private void ChangeCellSize()
		{
			for( int i=0; i<grid1.RowsCount; i++ )
				grid1.Rows[i].Height = height_cells;
			grid1.Columns[0].Width = 0;
			grid1.Columns[1].Width = width_header;
			grid1.Columns[2].Width = width_word;
			grid1.Columns[3].Width = width_answer;
			grid1.Columns[4].Width = width_history;
			grid1.Columns[5].Width = width_header;
			grid1.Columns[6].Width = width_word;
			grid1.Columns[7].Width = width_answer;
			grid1.Columns[8].Width = width_history;
		}

		/// <summary>
		/// Called through CustomCellBehavior after a word or answer cell is edited. RowColumnToNo
		/// turns the cell into a word number on the current page, and pos names the field: 1 is the
		/// word, 2 the answer, and other fields are ignored.
		/// </summary>
		private void OnValueChanged(int row, int column)
		{
			int no, pos;
			no = RowColumnToNo( row, column, out pos );
			if( pos==1 ) {
				string a = CurrentPageData.Keywords[no];
				// When a search is active and its key is a prefix of the word's keyword, the
				// search is set up again before and after the change, so the cursors see both the
				// old and the new keyword. SetRetriever also restarts the walk from its head.
				if( ih!=null && a!=null && a.Length>=ih.Key.Length && ih.Key==a.Substring(0,ih.Key.Length) )
					SetRetriever( ih.Key );
				CurrentPageData.SetWord( no, (string)grid1[row,column].Value );
				a = CurrentPageData.Keywords[no];
				if( ih!=null && a!=null && a.Length>=ih.Key.Length && ih.Key==a.Substring(0,ih.Key.Length) )
					SetRetriever( ih.Key );
			} else if( pos==2 ) {
				CurrentPageData.SetAnswer( no, (string)grid1[row,column].Value );
			}
		}

		/// <summary>
		/// Rebuilds the whole grid: visual models, the header row and PageSize/2 data rows, with
		/// number cells left blank until ResetHeaderNumber fills them. Every call makes a new
		/// CustomCellBehavior, so CallEvent starts out true again.
		/// </summary>
		private void CreateCells()
		{
			int i,j;
			ccb = new CustomCellBehavior( new CustomCellBehavior.ValueChangedHandler(this.OnValueChanged) );

			// One string data model is shared by all word and answer cells, which are the only
			// cells given a data model and the change behavior.
			SourceGrid2.DataModels.IDataModel data = SourceGrid2.Utility.CreateDataModel( typeof(string) );
			
			header = new SourceGrid2.VisualModels.Common(false);
			header.Font = tableFont;
			header.BackColor = Color.LightGray;
			header.TextAlignment = SourceLibrary.Drawing.ContentAlignment.MiddleCenter;
			header.Border = new SourceGrid2.RectangleBorder(new SourceGrid2.Border(Color.Black, 1), new SourceGrid2.Border(Color.Black, 1), new SourceGrid2.Border(Color.Black, 1), new SourceGrid2.Border(Color.Black, 1));

			number = new SourceGrid2.VisualModels.Common(false);
			number.Font = tableFont;
			number.BackColor = Color.LightGray;
			number.TextAlignment = SourceLibrary.Drawing.ContentAlignment.MiddleRight;
			number.Border = header.Border;

			vmhistory = new SourceGrid2.VisualModels.Common(false);

			editable = new SourceGrid2.VisualModels.Common(false);
			editable.Font = tableFont;

			// With the default page size of 50 this is 26 rows: one header row and 25 rows holding
			// two words each.
			grid1.RowsCount = 1 + this.PageSize/2;
			grid1.ColumnsCount = 9;
			grid1.FixedRows = 1;
			grid1.FixedColumns = 1;
			grid1.Selection.SelectionMode = SourceGrid2.GridSelectionMode.Cell;
			grid1.ContextMenuStyle = (SourceGrid2.ContextMenuStyle.ClearSelection | SourceGrid2.ContextMenuStyle.CopyPasteSelection);

			grid1.Rows[0].Height = this.Height_Cells;

			grid1[0,0] = new SourceGrid2.Cells.Real.Cell("");
			grid1[0,1] = new SourceGrid2.Cells.Real.Cell("", null, header);
			grid1[0,2] = new SourceGrid2.Cells.Real.Cell("単語", null, header);
			grid1[0,3] = new SourceGrid2.Cells.Real.Cell("意味", null, header);
			grid1[0,4] = new SourceGrid2.Cells.Real.Cell("履歴", null, header);
			grid1[0,5] = new SourceGrid2.Cells.Real.Cell("", null, header);
			grid1[0,6] = new SourceGrid2.Cells.Real.Cell("単語", null, header);
			grid1[0,7] = new SourceGrid2.Cells.Real.Cell("意味", null, header);
			grid1[0,8] = new SourceGrid2.Cells.Real.Cell("履歴", null, header);

			grid1.Columns[0].Width = 0;
			grid1.Columns[1].Width = this.Width_Header;
			grid1.Columns[2].Width = this.Width_Word;
			grid1.Columns[3].Width = this.Width_Answer;
			grid1.Columns[4].Width = this.Width_History;
			grid1.Columns[5].Width = this.Width_Header;
			grid1.Columns[6].Width = this.Width_Word;
			grid1.Columns[7].Width = this.Width_Answer;
			grid1.Columns[8].Width = this.Width_History;
            
			for( j=1; j<PageSize/2+1; j++ ) {
				grid1.Rows[j].Height = this.Height_Cells;
				grid1[j,0] = new SourceGrid2.Cells.Real.Cell("");
				for( i=1; i<9; i++ ) {
					if( i==1||i==5 ) {
						grid1[j,i] = new SourceGrid2.Cells.Real.Cell("", null, number);
					} else if( i==4||i==8 ) {
						grid1[j,i] = new SourceGrid2.Cells.Real.Cell("", null, vmhistory);
					} else {
						grid1[j,i] = new SourceGrid2.Cells.Real.Cell("", data, editable);
						grid1[j,i].DataModel = data;
						grid1[j,i].Behaviors.Add( ccb );
					}
				}
			}
		}

		private void grid1_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
		{
			// Each layout pass rebuilds the cells and refills them from the current page, which is
			// also how changed widths and heights reach the grid.
			CreateCells();
			ResumeContents();
		}
		
		public void ClearAll()
		{
			// Starts over on page 0 with a fresh page list and drops any search, so no cursor
			// points into the old data.
			current_page = 0;
			pageDataList = new tangooboera_.Database.PageDataList( pagesize );
			ih = null;	keyCurrent = "";
			ResumeContents();
		}

		private void ReflectFromPageData()
		{
			// If the page index is past the list, nothing is written and the cells keep their
			// values. CallEvent is switched off around the writes, so filling cells does not call
			// back into SetWord and SetAnswer.
			if( this.CurrentPage>=pageDataList.Count ) return;
			ccb.CallEvent = false;
			tangooboera_.Database.PageData pd = pageDataList[CurrentPage];
			int i,j,n=0;

			// Both branches visit words in number order n = 0..PageSize-1 and differ only in
			// whether rows or blocks form the outer loop, matching NoToRowColumn.
			if( ArrangeMode==ArrangeModeEnum.Horz ) {
				for( i=1; i<PageSize/2+1; i++ ) {
					for( j=2; j<=6; j+=4 ) {
						grid1[i,j].Value = pd[n].Word;
						grid1[i,j+1].Value = pd[n].Answer;
						string s = pd[n].History;
						// The history cell shows at most the last HistoryLength characters: with
						// length 3, a history of "abcde" shows "cde", "ab" shows as is, and a
						// blank word blanks its history.
						if( pd[n].Word=="" ) {
							grid1[i,j+2].Value = "";
						} else if( s.Length>=HistoryLength ) {
							grid1[i,j+2].Value = s.Substring( s.Length-HistoryLength, HistoryLength );
						} else if( s.Length>=1 ) {
							grid1[i,j+2].Value = s;
						} else {
							grid1[i,j+2].Value = "";
						}
						n++;
					}
				}
			} else {
				for( j=2; j<=6; j+=4 ) {
					for( i=1; i<PageSize/2+1; i++ ) {
						grid1[i,j].Value = pd[n].Word;
						grid1[i,j+1].Value = pd[n].Answer;
						string s = pd[n].History;
						if( pd[n].Word=="" ) {
							grid1[i,j+2].Value = "";
						} else if( s.Length>=HistoryLength ) {
							grid1[i,j+2].Value = s.Substring( s.Length-HistoryLength, HistoryLength );
						} else if( s.Length>=1 ) {
							grid1[i,j+2].Value = s;
						} else {
							grid1[i,j+2].Value = "";
						}
						n++;
					}
				}
			}
			ccb.CallEvent = true;
		}

		private void ReflectToPageData()
		{
		}
		
		/// <summary>
		/// Refreshes the grid from the page data and renumbers the number cells; called after a
		/// change of page, list, font or arrangement.
		/// </summary>
		public void ResumeContents()
		{
			ReflectFromPageData();
			ResetHeaderNumber();
		}

		private void ResetHeaderNumber()
		{
			int i,j;
			// Numbers start at 1 on each page and follow the same order as ReflectFromPageData, so
			// the number shown in a cell is its word number plus one.
			int n=1;

			if( ArrangeMode==ArrangeModeEnum.Horz ) {
				for( i=1; i<PageSize/2+1; i++ )
					for( j=1; j<=5; j+=4 ) {
						grid1[i,j].Value = n;
						n++;
					}
			} else {
				for( j=1; j<=5; j+=4 )
					for( i=1; i<PageSize/2+1; i++ ) {
						grid1[i,j].Value = n;
						n++;
					}
			}
		}
		
		/// <summary>
		/// The loader of the latest load; EndLoading and StopLoading read it, so they rely on
		/// LoadData having run first.
		/// </summary>
		private ThreadLoading tl=null;
		WaitingProcessSplash wps = new WaitingProcessSplash();

		//	current_page 現在表示中のページ番号。
		private int current_page = 0;
		//	pageSize １ページ当たりの単語数。
		private int pagesize = 50;

		/// <summary>
		/// While the thread is not finished, each tick only updates the splash progress. Once it is
		/// finished, a non-null result replaces the page list and the view returns to page 0; the
		/// cursor, splash and timer are reset whether or not a list came back.
		/// </summary>
		private void EndLoading( Object sender, System.EventArgs e )
		{
			if( !tl.Finish ) {
				wps.Progress(tl.CountWords, tl.WordsToRead);
				return;
			}
			if (tl.PageDataList != null)
			{
				current_page = 0;
				pageDataList = tl.PageDataList;
				// An empty book gets the one empty page that a new table has.
				if( pageDataList.Count==0 )
					pageDataList.Add( new tangooboera_.Database.PageData( PageSize ) );
				ih = null;	keyCurrent = "";
				ResumeContents();
				//	repaint the grid control.
			}
			Cursor.Current = Cursors.Default;
			wps.Finish();
			timer.Enabled = false;
		}
		
		System.Windows.Forms.Timer timer = new Timer();
		private void StopLoading( Object sender, System.EventArgs e )
		{
			tl.StopProcess();
		}

		/// <summary>
		/// Starts an asynchronous load and returns at once; the grid changes only later, when
		/// EndLoading sees the thread finish.
		/// </summary>
		public void LoadData( string filename, Format format )
		{
			tl = new ThreadLoading();
			wps.Start(tl.WordsToRead);
			wps.TopMost = true;
			tl.LoadData( filename, format, pagesize );
			Cursor.Current = Cursors.WaitCursor;
			timer.Enabled = true;
		}
		
		public void SaveData( string filename, Format format )
		{
			ReflectToPageData();
			// Only CSV and ORZ are written; any PDIC format falls through the switch and nothing
			// is saved.
			switch( format ) {
				case Format.CSV:
					tangooboera_.Database.Parser.SaveAsCSV( filename, pageDataList, pagesize );
					break;
				case Format.ORZ:
					tangooboera_.Database.Parser.SaveAsORZ( filename, pageDataList, pagesize );
					break;
			}
		}
		
		public int CurrentPage
		{
			get { return current_page; }
		}
		
		public int PageSize
		{
			get { return pagesize; }
		}
		
		public int Pages
		{
			get { return pageDataList.Count; }
		}

        //  表示中のページの単語がすべて空かどうかを返す。
        public bool IsKeyWordsEmpty()
        {
            // Reads the grid, not the page data: the word columns 2 and 6 of every data row are
            // checked, and any non-null value that is not a string also counts as a word.
            bool ans = true;
            for (int i = 1; i < pagesize / 2 + 1; i++)
            {
                if (grid1[i, 2].Value != null)
                {
                    if (grid1[i, 2].Value is string)
                    {
                        string word = (string)grid1[i, 2].Value;
                        if (word != null && word != "")
                        {
                            ans = false;
                            break;
                        }
                    }
                    else
                    {
                        ans = false;
                        break;
                    }
                }
                if (grid1[i, 6].Value != null)
                {
                    if (grid1[i, 6].Value is string)
                    {
                        string word = (string)grid1[i, 6].Value;
                        if (word != null && word != "")
                        {
                            ans = false;
                            break;
                        }
                    }
                    else
                    {
                        ans = false;
                        break;
                    }
                }
            }
            return ans;
        }

		//	current PageData from the page data list is capturable by this property.
		public tangooboera_.Database.PageData CurrentPageData
		{
			get
			{
				ReflectToPageData();
				return pageDataList[CurrentPage];
			}
		}
		
		/// <summary>
		/// Moving past the last page appends an empty page of PageSize words, so paging forward
		/// never runs off the list: a list of 3 pages viewed on page 2 grows to 4.
		/// </summary>
		public void MoveNextPage()
		{
			ReflectToPageData();
			this.current_page++;
			if( this.current_page==pageDataList.Count ) {
				pageDataList.Add(
					new tangooboera_.Database.PageData( PageSize ) );
			}
			this.ResumeContents();
		}
		
		/// <summary>
		/// On page 0 it stays put but still renumbers the cells.
		/// </summary>
		public void MovePrevPage()
		{
			if( this.current_page>0 ) {
				this.ReflectToPageData();
				this.current_page--;
				this.ReflectFromPageData();
            }
			
			ResetHeaderNumber();
		}
		
		/// <summary>
		/// Used by the search methods; a page outside the list, or the current page, changes
		/// nothing.
		/// </summary>
		private void MovePageTo( int page )
		{
			if( page==this.current_page ) {
				return;
			}
			if( page<0 || page>=pageDataList.Count ) {
				return;
			}
			this.ReflectToPageData();
			this.current_page = page;
			this.ResumeContents();
		}
		
		//	hilighter displays as animation with black/white the cell
		//	where the word appears.
		Hilighter hilighter = null;
		/// <summary>
		/// Takes a word number on the current page and blinks its number cell in column 1 or 5. If
		/// the cell is not fully inside the visible area, the grid scrolls so that the cell sits
		/// one row below the top, clamped so the view does not pass the table's right or bottom
		/// edge.
		/// </summary>
		public void Hilight( int no )
		{
			int row, col;
			NoToRowColumn( no, out row, out col );
			// Disposing the previous highlighter puts its cell back before the new one starts.
			if( hilighter!=null ) hilighter.Dispose();
			Rectangle rect = RowColumnToRectangle(row,col);
			int left = rect.X, right = left+rect.Width;
			int up = rect.Y, bottom = up+rect.Height;
			// CustomScrollPosition grows negative as the content scrolls, so its negation is the
			// content coordinate of the visible top-left corner.
			int leftX = -grid1.CustomScrollPosition.X;
			int upY = -grid1.CustomScrollPosition.Y;
			int rightX = leftX+grid1.Width;
			int bottomY = upY+grid1.Height;
			if( left<leftX || up<upY || right>rightX || bottom>bottomY  ) {
				up -= this.height_cells;
				if( this.TableWidth<left+this.Width ) left = this.TableWidth-this.Width;
				if( this.TableHeight<up+this.Height ) up = this.TableHeight-this.Height + 10;
				grid1.CustomScrollPosition = new Point( -left, -up );
			}
			hilighter = new Hilighter( grid1, row, col, number );
		}

		string keyCurrent = "";
		public string KeyCurrentRetrieve
		{	get { return keyCurrent; }
		}

		/// <summary>
		/// Asks the page list for the index entries matching key and points the cursor at the head.
		/// index and listCur are reset, so the next RetrieveNext loads the first entry's list.
		/// </summary>
		public void SetRetriever( string key )
		{
			pageDataList.GetRetriever( key, out ih_head, out ih_tail );
			ih = (IndexHandle)ih_head.Clone();
			index = 0;
			listCur = null;
			keyCurrent = key;
		}
		
		SortedList listCur=null;
		/// <summary>
		/// index counts within listCur, a SortedList of WordPosition values; past its end, ih moves
		/// to the next index entry, wrapping back to just after ih_head. Right after SetRetriever,
		/// index becomes 1 with listCur null, so the first entry's list is loaded and its item 0
		/// shown. A found position switches the page and blinks the word's number cell.
		/// </summary>
		public void RetrieveNext()
		{
			if( ih==null ) return;
			index++;
			if( listCur==null || listCur.Count<=index ) {
				if( !ih.Next() ) {
					ih = (IndexHandle)ih_head.Clone();
					ih.Next();
				}
				listCur = (SortedList)ih.Value;
				index = 0;
			}

			if( listCur!=null && listCur.Count>index && index>=0 ) {
				WordPosition wp = (WordPosition)listCur.GetByIndex(index);
				this.MovePageTo(wp.page);
				this.Hilight(wp.cell_no);
			} else {
				System.Windows.Forms.MessageBox.Show("単語がみつかりません");
				ih_head = ih_tail = null;	ih = null;
			}
		}

		/// <summary>
		/// Mirror of RetrieveNext: stepping below index 0 moves ih to the previous entry, wrapping
		/// from ih_tail, and starts at that list's last item.
		/// </summary>
		public void RetrievePrev()
		{
			if( ih==null ) return;
			index--;
			if( listCur==null || index<0 ) {
				if( !ih.Prev() ) {
					ih = (IndexHandle)ih_tail.Clone();
					ih.Prev();
				}

				listCur = (SortedList)ih.Value;
				if( listCur!=null ) index = listCur.Count-1;
			}
			if( listCur!=null && listCur.Count>index && index>=0 ) {
				WordPosition wp = (WordPosition)listCur.GetByIndex(index);
				this.MovePageTo(wp.page);
				this.Hilight(wp.cell_no);
			} else {
				System.Windows.Forms.MessageBox.Show("単語がみつかりません");
				ih_head = ih_tail = null;	ih = null;
			}
		}

		
		/// <summary>
		/// Returns the cell's pixel rectangle in content coordinates: x sums the widths of the
		/// columns to its left, and y assumes a uniform row height. With the default widths, row 3
		/// column 5 gives x = 0+25+145+165+40 = 375 and y = 45. Out-of-range indices leave x, y or
		/// the width at 0.
		/// </summary>
		private Rectangle RowColumnToRectangle( int row, int column )
		{
			int x=0, y=0, w=0;

			if( column>=0 && column<grid1.ColumnsCount ) {
				for( int i=0; i<column; i++ )
					x += grid1.Columns[i].Width;
				w = grid1.Columns[column].Width;
			}
			
			if( row>=0 && row<grid1.RowsCount )
				y = row*height_cells;

			return new Rectangle(x,y,w,height_cells);
		}

		/// <summary>
		/// Maps a word number to its number cell. In Horz with PageSize 50, word 7 is row 4, column
		/// 5; in Vert, word 7 is row 8, column 1, and word 32 is row 8, column 5.
		/// </summary>
		private void NoToRowColumn(int no, out int row, out int column)
		{
			switch (arrange_mode)
			{
				case ArrangeModeEnum.Horz:		//	横並び
					row		= no / 2 + 1;
					column	= ((no & 1)== 0) ? 1 : 5;
					break;
				
				case ArrangeModeEnum.Vert:		//	縦並び
				default:
					row		= no % (PageSize /2) +1;
					column	= (no / (PageSize /2) == 0) ? 1 : 5;
					break;
			}
		}
		
		/// <summary>
		/// Same mapping as NoToRowColumn.
		/// </summary>
		private void NoToRowColumn_enter( int no, out int row, out int column )
		{
			switch( arrange_mode ) {
				case ArrangeModeEnum.Horz:		//	横並び
					row		= no / 2 + 1;
					column	= ((no & 1)==0) ? 1 : 5;
					break;
				
				case ArrangeModeEnum.Vert:		//	縦並び
				default:
					row		= no % (PageSize/2) + 1;
					column	= (no/(PageSize/2)==0) ? 1 : 5;
					break;
			}
		}

		private int RowColumnToNo(int row, int column, out int pos)
		{
			// Parses as (column-1)&3, giving the field within a block: 0 number, 1 word, 2 answer,
			// 3 history. Row 3, column 7 gives pos 2 and word 5 in Horz, or word 27 in Vert with
			// PageSize 50.
			pos = column - 1 & 3;
			
			switch (arrange_mode)
			{
				case ArrangeModeEnum.Horz:		//	横並び
					return (row - 1) * 2 + (column -1) / 4;
				
				case ArrangeModeEnum.Vert:		//	縦並び
				default:
					return row -1 + (column - 1) / 4 * (PageSize / 2);
			}
		}

		/// <summary>
		/// Tab and Shift+Tab always step between fields, while Enter and Shift+Enter follow EE.
		/// Shift reverses the direction, and handled keys return true so the form does not process
		/// them further.
		/// </summary>
		protected override bool ProcessDialogKey(System.Windows.Forms.Keys keyData)
		{
			switch (keyData)
			{	case Keys.Tab:
				case (Keys.Shift | Keys.Tab):
				{	
					bool increment = ((keyData & Keys.Shift) != Keys.Shift);
					MoveCursor(true, increment);return true;

				}
			}

			switch (keyData)
			{	case Keys.Enter:		//	押されたのがEnterキーなら・・・。
				case (Keys.Shift | Keys.Enter):
					bool increment = ((keyData & Keys.Shift) != Keys.Shift);

					switch( enter_arrange_mode ) {
						case EnterEnum.Yoko:
							MoveCursor(true, increment);
							return true;
						case EnterEnum.Tate:
						default:
							MoveCursor(false, increment);
							return true;
					}
			}
			return	base.ProcessDialogKey (keyData);
		}

		/// <summary>
		/// With is_tab, the field steps word, answer, next word's word, and backward answer, word,
		/// previous word's answer; without it, the field is kept and the word number moves by one.
		/// Numbers wrap within the page, so Tab on the answer of word PageSize-1 goes to word 0's
		/// word cell. A focused number or history cell counts as field 0 or 3.
		/// </summary>
		private void MoveCursor( bool is_tab, bool increment )
		{
			ICell	cFocusCell	= grid1.FocusCell;
			int		row			= cFocusCell.Row;
			int		column		= cFocusCell.Column;
			int		pos;
		
			int	next	= RowColumnToNo( row, column, out pos );

			if( increment )
			{	if( !is_tab )
				{	next++;
				} else if (pos >= 2) {
					next++; pos = 1;
				} else
					pos++;

				if( next >= PageSize )
					next = 0;
			} else {
				if( !is_tab )
				{	next--;
				} else if (pos <= 1) {
					next--; pos = 2;
				} else
					pos--;
				if( next < 0 )
					next = PageSize - 1;
			}

			NoToRowColumn( next, out row, out column );
			// NoToRowColumn returns the number column, so adding pos selects the field in that
			// block.
			column += pos;
			grid1.SetFocusCell( grid1[row,column] );

		}

        /// <summary>
        /// Runs one file load on a worker thread; the UI thread reads only Finish, PageDataList and
        /// the parser's progress counters. LoadData stores the inputs and then starts the thread.
        /// </summary>
        private class ThreadLoading
        {
            private PageDataList pageDataList;
            private string filename;
            private Format format;
            private int pagesize;
            private bool stop_process;
			/// <summary>
			/// Sets the flag that the PDIC imports receive by reference; the other formats are not
			/// passed it.
			/// </summary>
			public void StopProcess() { stop_process = true; }
			public int CountWords
			{	get
				{	return tangooboera_.Database.Parser.CountWords;
				}
			}
			public int WordsToRead
			{	get
				{	return tangooboera_.Database.Parser.WordsToRead;
				}
			}
            public PageDataList PageDataList
            {
                get { return pageDataList; }
            }
            private bool finish=false;
            public bool Finish
            {
                get { return finish; }
            }
            public ThreadLoading()
            {
                pageDataList = null;
            }

            /// <summary>
            /// Parses the file by format into a new PageDataList, with ORZ and any other value
            /// taking the default branch. finish is set only after the list is stored, and
            /// EndLoading polls it.
            /// </summary>
            private void DoThread()
            {
				stop_process = false;
                switch (format)
                {
                    case Format.CSV:
                        pageDataList = tangooboera_.Database.Parser.LoadFromCSV(filename, pagesize);
                        break;
                    case Format.PDIC_OneLine:
                        pageDataList = tangooboera_.Database.Parser.ImportFromPDICOneLine(filename, pagesize);
                        break;
                    case Format.PDIC_LearnOff:
                        pageDataList = tangooboera_.Database.Parser.ImportFromPDIC(filename, pagesize, true, ref stop_process);
                        break;
                    case Format.PDIC_All:
                        pageDataList = tangooboera_.Database.Parser.ImportFromPDIC(filename, pagesize, false, ref stop_process);
                        break;
                    default:
                        pageDataList = tangooboera_.Database.Parser.LoadFromORZ(filename, pagesize);
                        break;
                }
                finish = true;
            }
            
            public void LoadData(string filename, Format format, int pagesize)
            {
                this.filename = filename;
                this.format = format;
                this.pagesize = pagesize;
                
                // Until the thread stores its result, PageDataList returns this placeholder list.
                pageDataList = new PageDataList(pagesize,1);
                
                finish = false;
                System.Threading.Thread thr1 = new System.Threading.Thread(new System.Threading.ThreadStart(this.DoThread));
                thr1.Start();
            }
        }

		public enum Format { CSV, ORZ, PDIC_LearnOff, PDIC_All, PDIC_OneLine };

		/// <summary>
		/// Forwards grid value changes to a handler as row and column, unless CallEvent is false.
		/// </summary>
		private class CustomCellBehavior : SourceGrid2.BehaviorModels.Common
		{
			public delegate void ValueChangedHandler( int row, int column );
			private ValueChangedHandler vch;
			public bool CallEvent = true;
            
			public CustomCellBehavior( ValueChangedHandler vch )
			{
				this.vch = vch;
			}

			public override void OnValueChanged( SourceGrid2.PositionEventArgs e )
			{
				if( vch!=null && CallEvent )
					vch( e.Position.Row, e.Position.Column );
				base.OnValueChanged (e);
			}			
		}

		/// <summary>
		/// Blinks one grid cell between black and white every 300 ms by swapping its visual model.
		/// Ten ticks take about three seconds, after which it disposes itself and puts back the
		/// model it was given.
		/// </summary>
		private class Hilighter : IDisposable
		{
			SourceGrid2.Grid grid;
			SourceGrid2.VisualModels.IVisualModel vm_prev, vm_hilight1, vm_hilight2;
			System.Windows.Forms.Timer timer;
			int row, column;
			int count;

			public Hilighter( SourceGrid2.Grid grid, int row, int column, SourceGrid2.VisualModels.Common number )
			{
				this.grid = grid;
				this.row = row;
				this.column = column;
				count = 0;
				timer = new Timer();
				timer.Interval = 300;
				vm_prev = number;
				vm_hilight1 = (SourceGrid2.VisualModels.Common)number.Clone();
				vm_hilight1.BackColor = Color.Black;
				vm_hilight1.ForeColor = Color.White;
				vm_hilight1.TextAlignment = SourceLibrary.Drawing.ContentAlignment.MiddleRight;
				vm_hilight1.Border = new SourceGrid2.RectangleBorder(new SourceGrid2.Border(Color.Black, 1), new SourceGrid2.Border(Color.Black, 1), new SourceGrid2.Border(Color.Black, 1), new SourceGrid2.Border(Color.Black, 1));
				vm_hilight2 = (SourceGrid2.VisualModels.Common)number.Clone();
				vm_hilight2.BackColor = Color.White;
				vm_hilight2.ForeColor = Color.Black;
				vm_hilight2.TextAlignment = SourceLibrary.Drawing.ContentAlignment.MiddleRight;
				vm_hilight2.Border = new SourceGrid2.RectangleBorder(new SourceGrid2.Border(Color.White, 1), new SourceGrid2.Border(Color.White, 1), new SourceGrid2.Border(Color.White, 1), new SourceGrid2.Border(Color.White, 1));

				grid[row,column].VisualModel = vm_hilight1;
				timer.Tick += new EventHandler(this.timer_Tick);
				timer.Enabled = true;
			}

			private void timer_Tick(object sender, System.EventArgs e)
			{
				// Even counts show black and odd counts white; the tenth tick ends the blink.
				count++;
				if( (count&1)==0 )
					grid[row,column].VisualModel = vm_hilight1;
				else
					grid[row,column].VisualModel = vm_hilight2;

				if( count==10 ) {
					this.Dispose();
				}
			}
			
			/// <summary>
			/// Restores the cell's model and stops the timer; Hilight calls this early when a new
			/// highlight replaces a running one.
			/// </summary>
			public void Dispose()
			{
				grid[row,column].VisualModel = vm_prev;
				timer.Dispose();
			}
		}

	}
}
