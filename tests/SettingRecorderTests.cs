/*
 * Tests SettingRecorder on the settings file in the test's own config folder. A saved set of
 * window parameters, font included, must load back unchanged. A missing file or unknown enum names
 * must fall back to the defaults.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace tangooboera_.Tests
{
	public class SettingRecorderTests
	{
		[Fact]
		public void SaveThenLoadGivesBackEverySetting()
		{
			// Checks that the settings file lies inside the test folder that TestUtil points the
			// config home at.
			Assert.StartsWith(TestUtil.Dir, TestUtil.SettingsFile);
			Font font = new Font(Control.DefaultFont.FontFamily, 14, FontStyle.Bold | FontStyle.Underline);
			SettingRecorder.SettingWindowParams swp = new SettingRecorder.SettingWindowParams(font);
			swp.timeLimit = 5;
			swp.arrangeMode = TableControl.ArrangeModeEnum.Horz;
			swp.ee = TableControl.EnterEnum.Yoko;
			swp.removePause = true;
			new SettingRecorder(Control.DefaultFont).SaveSettingWindowParams(swp);

			SettingRecorder.SettingWindowParams back = new SettingRecorder(Control.DefaultFont).LoadSettingWindowParams();
			Assert.Equal(5, back.timeLimit);
			Assert.Equal(TableControl.ArrangeModeEnum.Horz, back.arrangeMode);
			Assert.Equal(TableControl.EnterEnum.Yoko, back.ee);
			Assert.True(back.removePause);
			Assert.Equal(font.FontFamily.Name, back.tableFont.FontFamily.Name);
			// The font is rebuilt from its family, size and style, so the test compares those and
			// not the instance.
			Assert.Equal(14, back.tableFont.Size);
			Assert.Equal(FontStyle.Bold | FontStyle.Underline, back.tableFont.Style);
		}

		[Fact]
		public void DefaultsWithoutAFileAndUnknownModesLeaveTheValue()
		{
			if (File.Exists(TestUtil.SettingsFile)) File.Delete(TestUtil.SettingsFile);
			SettingRecorder.SettingWindowParams swp = new SettingRecorder(Control.DefaultFont).LoadSettingWindowParams();
			// Without a file the defaults are a limit of 3, Vert, Tate, no pause removal, and the
			// very font given to the constructor.
			Assert.Equal(3, swp.timeLimit);
			Assert.Equal(TableControl.ArrangeModeEnum.Vert, swp.arrangeMode);
			Assert.Equal(TableControl.EnterEnum.Tate, swp.ee);
			Assert.False(swp.removePause);
			Assert.Same(Control.DefaultFont, swp.tableFont);

			Directory.CreateDirectory(Path.GetDirectoryName(TestUtil.SettingsFile));
			// Names that match no enum value leave Vert and Tate in place, while the valid limit
			// of 2 is still read.
			File.WriteAllText(TestUtil.SettingsFile, "<TangoOboera><SettingWindow><TimeLimit>2</TimeLimit><ArrangeMode>Diagonal</ArrangeMode><EnterEnum>Up</EnterEnum></SettingWindow></TangoOboera>");
			swp = new SettingRecorder(Control.DefaultFont).LoadSettingWindowParams();
			Assert.Equal(2, swp.timeLimit);
			Assert.Equal(TableControl.ArrangeModeEnum.Vert, swp.arrangeMode);
			Assert.Equal(TableControl.EnterEnum.Tate, swp.ee);
		}
	}
}
