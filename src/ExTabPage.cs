using System.Windows.Forms;

namespace tangooboera_
{
	/// <summary>
	/// Summary description for ExTabPage.
	/// </summary>
	public class ExTabPage : TabPage
	{
		/// <summary>
		/// Adds no behaviour to TabPage, and SetTitle ignores its argument.
		/// </summary>
		public ExTabPage()
		{
		}

		public void SetTitle (object sender)
		{
		}
	}
}
