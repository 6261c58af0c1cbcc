/*
 * Saves the settings-window values to an XML file in the user's application-data folder and reads
 * them back. SettingRecorder holds one SettingWindowParams object. The constructor fills it with
 * defaults, each save replaces it, and each load changes it field by field. Saving writes one
 * element per field under TangoOboera/SettingWindow and packs the font into a comma-separated
 * string. Loading follows the same path with XPath and leaves a field unchanged when its element
 * is missing or empty; the two enum fields also stay unchanged when the text matches neither name.
 */
using System;
using System.IO;
using System.Text;
using System.Xml ;
using System.Xml.XPath;
using System.Drawing;


namespace tangooboera_
{
	public class SettingRecorder
	{
		const string XMLFILENAME = "TangoOboera.xml" ;

		/// <summary>
		/// LoadSettingWindowParams changes and returns this same object, so callers share one
		/// reference to it rather than separate copies.
		/// </summary>
		SettingWindowParams swp ;

		string ApplicationDirectory 
		{
			get 
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),"TangoOboera");
			}
		}
		
		string XmlFullPathFileName 
		{
			get 
			{
				return Path.Combine(this.ApplicationDirectory,XMLFILENAME); 
			}
		}

		public SettingRecorder(Font defaultFont)
		{
			swp = new SettingWindowParams(defaultFont);
		}

		public void SaveSettingWindowParams(SettingWindowParams swp)
		{
			// Keeping the saved object means a later load in this recorder starts from these
			// values instead of the constructor defaults.
			this.swp = swp;

			if ( Directory.Exists(this.ApplicationDirectory) == false )
			{
				Directory.CreateDirectory(this.ApplicationDirectory);
			}

			// Any existing file is overwritten completely. The element names below must match the
			// names that LoadSettingWindowParams selects.
			XmlTextWriter writer = new XmlTextWriter(this.XmlFullPathFileName,System.Text.Encoding.UTF8);
			writer.WriteStartDocument();
			writer.Formatting = Formatting.Indented ;
			writer.Indentation = 2 ;
			writer.WriteStartElement("TangoOboera");

			writer.WriteStartElement("SettingWindow");

			writer.WriteStartElement("TimeLimit");
			writer.WriteString(swp.timeLimit.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("ArrangeMode");
			// An enum's ToString writes the member name, such as Vert, which is the exact text the
			// load compares against.
			writer.WriteString(swp.arrangeMode.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("EnterEnum");
			writer.WriteString(swp.ee.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("RemovePause");
			writer.WriteString(swp.removePause.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("TableFont");
			writer.WriteString(Font2CSV(swp.tableFont));
			writer.WriteEndElement();

			writer.WriteEndElement();

			writer.WriteEndElement();

			writer.Close();
		}

		private string Font2CSV(Font font)
		{
			// Example: a regular Arial font at 9.75 is written as
			// "Arial,9.75,False,False,False,False". Loading reads the four bool fields back by
			// position, 2 to 5.
			return string.Format("{0},{1},{2},{3},{4},{5}",
				font.FontFamily.Name,
				font.Size.ToString(System.Globalization.CultureInfo.InvariantCulture),
				font.Bold,
				font.Italic,
				font.Strikeout,
				font.Underline
				);
		}

		public SettingWindowParams LoadSettingWindowParams()
		{
			XmlDocument xd = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched while loading.
			xd.XmlResolver = null;
			// When the file is absent, the current object is returned unchanged.
			if ( File.Exists(this.XmlFullPathFileName) == true )
			{
				xd.Load(this.XmlFullPathFileName);

				XPathNavigator nav = xd.CreateNavigator();
				nav.MoveToRoot();
				// The absolute path takes the first TangoOboera element under the root, and
				// SettingWindow is looked up relative to it.
				XPathNavigator TangoOboeraNav = this.GetFirstParameter(nav,"/TangoOboera");
				XPathNavigator SettingWindowNav = this.GetFirstParameter(TangoOboeraNav,"SettingWindow");

				// An absent element yields an empty string, which leaves the field unchanged. If
				// the element appears twice, the last one wins.
				string sTimeLimit = this.GetLastParameter(SettingWindowNav.Clone(),"TimeLimit");
				if ( sTimeLimit != string.Empty )
				{
					swp.timeLimit = int.Parse(sTimeLimit);
				}

				string sArrangeMode = this.GetLastParameter(SettingWindowNav.Clone(),"ArrangeMode");
				if ( sArrangeMode == TableControl.ArrangeModeEnum.Horz.ToString() )
				{
					swp.arrangeMode = TableControl.ArrangeModeEnum.Horz;
				}
				else if ( sArrangeMode == TableControl.ArrangeModeEnum.Vert.ToString() )
				{
					swp.arrangeMode = TableControl.ArrangeModeEnum.Vert;
				}

				string sEnterEnum = this.GetLastParameter(SettingWindowNav.Clone(),"EnterEnum");
				if ( sEnterEnum == TableControl.EnterEnum.Yoko.ToString() )
				{
					swp.ee = TableControl.EnterEnum.Yoko;
				}
				else if ( sEnterEnum == TableControl.EnterEnum.Tate.ToString() )
				{
					swp.ee = TableControl.EnterEnum.Tate;
				}

				string sRemovePause = this.GetLastParameter(SettingWindowNav.Clone(),"RemovePause");
				if ( sRemovePause != string.Empty )
				{
					swp.removePause = bool.Parse(sRemovePause);
				}

				string sTableFont = this.GetLastParameter(SettingWindowNav.Clone(),"TableFont");
				if ( sTableFont != string.Empty )
				{
					// Fields are read by position, so a shorter list fills only what it holds.
					// Example: "Arial,12" gives Arial at size 12 with no style flags.
					string[] ss = sTableFont.Split(',');
					FontFamily ff = this.swp.tableFont.FontFamily;
					// The default FontStyle is zero (Regular). Style is rebuilt only from the
					// flags in the string, so any style on the current font is not kept.
					FontStyle fs = new FontStyle();
					float fontSize = this.swp.tableFont.Size;
					if ( 5 < ss.Length )
					{
						if ( bool.Parse(ss[5]) == true )
						{
							fs |= FontStyle.Underline;
						}
					}
					if ( 4 < ss.Length )
					{
						if ( bool.Parse(ss[4]) == true )
						{
							fs |= FontStyle.Strikeout;
						}
					}
					if ( 3 < ss.Length )
					{
						if ( bool.Parse(ss[3]) == true )
						{
							fs |= FontStyle.Italic;
						}
					}
					if ( 2 < ss.Length )
					{
						if ( bool.Parse(ss[2]) == true )
						{
							fs |= FontStyle.Bold;
						}
					}
					if ( 1 < ss.Length )
					{
						// Size is written and parsed in the invariant culture, so a comma-decimal
						// culture does not split it into extra fields.
						fontSize = float.Parse(ss[1], System.Globalization.CultureInfo.InvariantCulture) ;
					}
					if ( 0 < ss.Length )
					{
						ff = new FontFamily(ss[0]) ;
					}
					// A new Font is built, and the shared object's tableFont now points to it.
					swp.tableFont = new Font(ff,fontSize,fs);
				}
			}
			return swp;
		}

		private XPathNavigator GetFirstParameter(XPathNavigator nav,string name)
		{
			XPathNodeIterator iter = nav.Select(name);
			if ( iter.MoveNext() == true ) 
			{
				return iter.Current;
			}
			return null;
		}

		/// <summary>
		/// Returns the text of every match in document order, or null rather than an empty array
		/// when nothing matches.
		/// </summary>
		private string[] GetParameters(XPathNavigator nav,string name)
		{
			System.Collections.ArrayList retList = new System.Collections.ArrayList();
			XPathNodeIterator iter = nav.Select(name);
			while ( iter.MoveNext() == true ) 
			{
				retList.Add(iter.Current.Value);
			}
			if ( retList.Count == 0 )
			{
				return null;
			}
			else
			{
				return (string[])retList.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// An empty element and a missing element both return an empty string, so callers cannot
		/// tell them apart.
		/// </summary>
		private string GetLastParameter(XPathNavigator nav,string name)
		{
			string retStr = string.Empty;
			XPathNodeIterator iter = nav.Select(name);
			while ( iter.MoveNext() == true ) 
			{
				retStr = iter.Current.Value;
			}
			return retStr;
		}

		/// <summary>
		/// 設定ウィンドウの設定値を保存したり、読み込んだりするのに使用するためのクラスです。
		/// </summary>
		public class SettingWindowParams
		{
			/// <summary>
			/// These defaults apply when no file exists or a field is absent from it.
			/// </summary>
			public int timeLimit = 3 ;
			public TableControl.ArrangeModeEnum arrangeMode = TableControl.ArrangeModeEnum.Vert ;
			public TableControl.EnterEnum ee = TableControl.EnterEnum.Tate ;
			public bool removePause = false ; 
			public Font tableFont ; 

			public SettingWindowParams(Font defaultFont)
			{
				this.tableFont = defaultFont ;
			}

			/// <summary>
			/// Takes a snapshot of the current values from the settings window and the table
			/// control so they can be saved.
			/// </summary>
			public SettingWindowParams(SettingWindow sw , TableControl tc )
			{
				timeLimit = sw.TimeLimit ;
				arrangeMode = tc.ArrangeMode ;
				ee = tc.EE ;
				removePause = sw.RemovePause;
				tableFont = sw.TableFont ;
			}
		}
	}
}
