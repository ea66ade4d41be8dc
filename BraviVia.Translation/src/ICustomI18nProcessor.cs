using System.Windows.Forms;

namespace BraviVia.Translation
{
	/// <summary>
	/// Allows client-code to implement their own processing of a control.
	/// </summary>
	public interface ICustomI18nProcessor
	{
		/// <summary>
		/// This is called for one control at a time, so any recursion into child controls is up to
		/// the caller.
		/// </summary>
		void Localize(Control ctrl);
	}
}
