// Stand-in for the SourceGrid2 grid library: the cells that TableControl puts into the grid.
// Written from TableControl's calls; not the library's own code.
using System;
using System.Collections;

using SourceGrid2.DataModels;
using SourceGrid2.VisualModels;

namespace SourceGrid2.Cells
{
	public interface ICell
	{
		int Row { get; }
		int Column { get; }
		object Value { get; set; }
		IVisualModel VisualModel { get; set; }
		IDataModel DataModel { get; set; }
		ArrayList Behaviors { get; }
	}
}

namespace SourceGrid2.Cells.Real
{
	/// <summary>
	/// A new Value raises OnValueChanged on the behaviours once the cell stands in a grid; a new
	/// Value or VisualModel repaints it.
	/// </summary>
	public class Cell : ICell
	{
		private object cellValue;
		private IDataModel dataModel;
		private IVisualModel visualModel;
		private ArrayList behaviors = new ArrayList();
		internal Grid grid = null;
		internal int row = -1, column = -1;

		public Cell(object value) : this(value, null, new SourceGrid2.VisualModels.Common(true))
		{
		}

		public Cell(object value, IDataModel dataModel, IVisualModel visualModel)
		{
			this.cellValue = value;
			this.dataModel = dataModel;
			this.visualModel = visualModel;
		}

		public int Row { get { return row; } }
		public int Column { get { return column; } }
		public ArrayList Behaviors { get { return behaviors; } }
		public IDataModel DataModel { get { return dataModel; } set { dataModel = value; } }

		public object Value
		{
			get { return cellValue; }
			set
			{
				cellValue = value;
				if (grid == null) return;
				foreach (SourceGrid2.BehaviorModels.Common b in behaviors)
					b.OnValueChanged(new PositionEventArgs(new Position(row, column)));
				grid.InvalidateCells();
			}
		}

		public IVisualModel VisualModel
		{
			get { return visualModel; }
			set
			{
				visualModel = value;
				if (grid != null) grid.InvalidateCells();
			}
		}
	}
}
