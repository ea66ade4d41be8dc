/*
 * A marker component used to attach LocalizableDesigner in the forms designer; its class body adds
 * no behaviour.
 */
using System.ComponentModel;
using System.ComponentModel.Design;

namespace BraviVia.Translation
{
	/// <summary>
	/// Summary description for LocalizableComponent.
	/// </summary>
	[Designer(typeof(LocalizableDesigner), typeof(IDesigner))]
	public class LocalizableComponent : System.ComponentModel.Component
	{
		public LocalizableComponent()
		{
		}
	}
}
