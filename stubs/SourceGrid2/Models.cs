// Stand-in for the SourceGrid2 grid library: the models, borders and small types that
// TableControl uses. Written from TableControl's calls; not the library's own code.
using System;
using System.ComponentModel;
using System.Drawing;

namespace SourceLibrary.Drawing
{
	public enum ContentAlignment { MiddleLeft, MiddleCenter, MiddleRight }
}

namespace SourceGrid2
{
	[Flags]
	public enum GridSpecialKeys { Tab = 1, Default = Tab }

	[Flags]
	public enum ContextMenuStyle { None = 0, ClearSelection = 1, CopyPasteSelection = 2 }

	public enum GridSelectionMode { Cell }

	public struct Border
	{
		public Color Color;
		public int Width;

		public Border(Color color, int width)
		{
			this.Color = color;
			this.Width = width;
		}
	}

	public struct RectangleBorder
	{
		public Border Top, Bottom, Left, Right;

		public RectangleBorder(Border top, Border bottom, Border left, Border right)
		{
			this.Top = top;
			this.Bottom = bottom;
			this.Left = left;
			this.Right = right;
		}
	}

	public struct Position
	{
		public int Row, Column;

		public Position(int row, int column)
		{
			this.Row = row;
			this.Column = column;
		}
	}

	public class PositionEventArgs : EventArgs
	{
		public Position Position;

		public PositionEventArgs(Position position)
		{
			this.Position = position;
		}
	}

	public class Utility
	{
		public static DataModels.IDataModel CreateDataModel(Type type)
		{
			return new DataModels.TypeDataModel(type);
		}
	}
}

namespace SourceGrid2.DataModels
{
	/// <summary>
	/// Turns an editor's text into a value; a cell with a data model is editable.
	/// </summary>
	public interface IDataModel
	{
		object StringToValue(string text);
	}

	internal class TypeDataModel : IDataModel
	{
		private Type type;

		public TypeDataModel(Type type)
		{
			this.type = type;
		}

		public object StringToValue(string text)
		{
			return TypeDescriptor.GetConverter(type).ConvertFromString(text);
		}
	}
}

namespace SourceGrid2.BehaviorModels
{
	public class Common
	{
		public virtual void OnValueChanged(PositionEventArgs e)
		{
		}
	}
}

namespace SourceGrid2.VisualModels
{
	public interface IVisualModel : ICloneable
	{
		Font Font { get; set; }
		Color BackColor { get; set; }
		Color ForeColor { get; set; }
		SourceLibrary.Drawing.ContentAlignment TextAlignment { get; set; }
		RectangleBorder Border { get; set; }
	}

	/// <summary>
	/// A null Font draws in the grid's own font. The flag is kept for the callers' signature
	/// only: this stand-in lets every model be changed.
	/// </summary>
	public class Common : IVisualModel
	{
		private Font font = null;
		private Color backColor = SystemColors.Window;
		private Color foreColor = SystemColors.WindowText;
		private SourceLibrary.Drawing.ContentAlignment textAlignment = SourceLibrary.Drawing.ContentAlignment.MiddleLeft;
		private RectangleBorder border = new RectangleBorder(new Border(Color.LightGray, 1), new Border(Color.LightGray, 1), new Border(Color.LightGray, 1), new Border(Color.LightGray, 1));

		public Common(bool readOnly)
		{
		}

		public Font Font { get { return font; } set { font = value; } }
		public Color BackColor { get { return backColor; } set { backColor = value; } }
		public Color ForeColor { get { return foreColor; } set { foreColor = value; } }
		public SourceLibrary.Drawing.ContentAlignment TextAlignment { get { return textAlignment; } set { textAlignment = value; } }
		public RectangleBorder Border { get { return border; } set { border = value; } }

		public object Clone()
		{
			return this.MemberwiseClone();
		}
	}
}
