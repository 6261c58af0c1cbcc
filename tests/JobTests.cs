using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace tangooboera_.Tests
{
	/// <summary>
	/// One short test a job, through the windows as the program joins them.
	/// </summary>
	public class JobTests
	{
		static Control Find(Control parent, Type type)
		{
			foreach (Control c in parent.Controls)
			{
				if (type.IsInstanceOfType(c)) return c;
				Control found = Find(c, type);
				if (found != null) return found;
			}
			return null;
		}

		[Fact]
		public void StartShowsTheTableWithSavedSettings()
		{
			if (File.Exists(TestUtil.SettingsFile)) File.Delete(TestUtil.SettingsFile);
			TrainWindow w = new TrainWindow();
			w.Show();
			TestUtil.Pump(delegate { return w.Visible; });
			TableControl table = (TableControl)Find(w, typeof(TableControl));
			SourceGrid2.Grid grid = (SourceGrid2.Grid)Find(table, typeof(SourceGrid2.Grid));
			Assert.Equal("単語", grid[0, 2].Value);
			Assert.Equal("履歴", grid[0, 8].Value);
			Assert.Equal(26, grid[1, 5].Value);
			w.Close();
			Assert.True(File.Exists(TestUtil.SettingsFile));
		}
	}
}
