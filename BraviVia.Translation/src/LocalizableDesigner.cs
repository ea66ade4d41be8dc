/*
 * At design time, keeps an XML string file in step with the form being edited. Initialize allows
 * only one LocalizableComponent per container and subscribes to the change service. Each Text
 * change or rename then reads the whole file named by ResourceFilename, edits one entry and writes
 * the file back. Keys follow the name.Text pattern that StringTable.SetControlText looks up at run
 * time.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Collections;

namespace BraviVia.Translation
{
	/// <summary>
	/// Summary description for LocalizableDesigner.
	/// </summary>
	public class LocalizableDesigner : ComponentDesigner
	{
		/// <summary>
		/// Kept so that Dispose can unsubscribe the same two handlers that Initialize added.
		/// </summary>
		private IComponentChangeService changeService;
		private StringTable stringTable;
		private string resourceFilename;

		[DesignOnly(true)]
		public string ResourceFilename 
		{
			get 
			{
				return resourceFilename;
			}
			set 
			{
				resourceFilename=value;
			}
		}

		public override void Initialize(IComponent component)
		{
			base.Initialize (component);

			// only one LocalizableComponent/Designer allowed per form!
			ComponentCollection components=component.Site.Container.Components;

			// Every component in the container is scanned, and finding a second
			// LocalizableComponent throws while this one is being initialised.
			foreach (Component comp in components)
			{
				if (comp!=component) 
				{
					if (comp is LocalizableComponent) 
					{
						throw new Exception("There is already a 'LocalizableComponent' on this form!");
					}
				}
			}

			// sanity check
			LocalizableComponent localizableComponent=component as LocalizableComponent;

			if (localizableComponent==null)
			{
				return;
			}

			// add event handlers
			changeService=(IComponentChangeService)GetService(typeof(IComponentChangeService));
			// register events
			changeService.ComponentChanged+=new ComponentChangedEventHandler(OnComponentChanged);
			changeService.ComponentRename+=new ComponentRenameEventHandler(OnComponentRename);
		}

		protected override void PreFilterProperties(IDictionary properties)
		{
			// Exposes the designer's own ResourceFilename as a string property of the component,
			// so it can be set at design time.
			PropertyDescriptor resourceFilenameProp=TypeDescriptor.CreateProperty(typeof(LocalizableDesigner), "ResourceFilename", typeof(string), new Attribute[0]);

			properties[resourceFilenameProp.Name]=resourceFilenameProp;
			
			base.PreFilterProperties(properties);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);

			// deregister events
			changeService.ComponentChanged-=new ComponentChangedEventHandler(OnComponentChanged);
			changeService.ComponentRename-=new ComponentRenameEventHandler(OnComponentRename);
		}

		protected void OnComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			// check changes
			if (e.Member==null || e.NewValue==e.OldValue)
			{
				return;
			}

			// check property name
			string propName=e.Member.Name;

			// Only Text edits are tracked; changes to other properties leave the file alone.
			if (propName!="Text")
			{
				return ;
			}

			// modify string table and save it to the file
			string id=((IComponent)e.Component).Site.Name;
			// Example: setting the Text of a component sited as okButton to OK stores
			// okButton.Text with the value OK.
			string key=string.Format("{0}.{1}", id, "Text");
			string newValue=(string)e.NewValue;

			ReadResourceFile();

			stringTable.SetString(key, newValue);

			WriteResourceFile();
		}

		protected void OnComponentRename(object sender, ComponentRenameEventArgs e)
		{
			if (e.NewName==e.OldName)
			{
				return;
			}

			string oldKey=string.Format("{0}.{1}", e.OldName, "Text");
			string newKey=string.Format("{0}.{1}", e.NewName, "Text");

			try
			{
				// AddString runs before DeleteString, and both run before the write. A failure
				// such as newKey already existing therefore leaves the file untouched and is shown
				// in a message box.
				ReadResourceFile();

				string val=stringTable.GetString(oldKey);

				stringTable.AddString(newKey, val);

				stringTable.DeleteString(oldKey);

				WriteResourceFile();
			}
			catch (Exception ex)
			{
				string msg=ex.Message;

				MessageBox.Show(msg, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		/// <summary>
		/// Read errors are shown rather than thrown, and the reader's table is taken either way, so
		/// callers continue with whatever it holds.
		/// </summary>
		protected void ReadResourceFile()
		{
			XmlStringTableReader reader=new XmlStringTableReader(resourceFilename);

			try
			{
				reader.Read();
			}
			catch (Exception ex)
			{
				string msg=string.Format("Error reading resource file! {0}", ex.Message);

				MessageBox.Show(msg, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			stringTable=reader.StringTable;
		}

		protected void WriteResourceFile()
		{
			// Write refuses a table that has no culture id; that error and any save error are
			// shown in a message box, not thrown.
			XmlStringTableWriter writer=new XmlStringTableWriter(resourceFilename, stringTable);

			try
			{
				writer.Write();
			}
			catch (Exception ex)
			{
				string msg=string.Format("Error writing resource file! {0}", ex.Message);

				MessageBox.Show(msg, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
