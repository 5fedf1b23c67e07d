/*
 * Saves and restores context menus as XML, one file per menu, in a "menus" folder found next to
 * the application, or in a subfolder for the current UI culture when one exists. Each custom menu
 * item copies its settings into a MenuItemMemento and back. serializeMenu and deserializeMenu walk
 * a ContextMenuStrip item by item and recurse into sub-menus, each stored in a file named after
 * it. appendDeserializedAutoMenu merges further memento files into one list, which
 * CreateDeserializedAutoMenu regroups by category before building items. The List search
 * predicates read static fields that are set just before each search.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using SAPSMenuItemsLib;

namespace ElteNo
{
	public class SAPSToolStripMenuItemBase : ToolStripMenuItem
	{


		private IContainer components;

		protected string parameterName="";
		protected ConnectionType docConnectionType;
		protected string docComponentName="Server";
		protected ComponentType docComponentType;
		protected ItemCategory category=ItemCategory.Default;
		protected ActionType actionActivationType;
		protected string customActivateString="";
		protected string customDeactivateString="";
		protected ABCCategory abcCategory;
		protected One23Category one23Category;
		/// <summary>
		/// Kept apart from base.Visible because ToolStripItem.Visible reads false while the item is
		/// not shown, such as when its menu is closed. The Visible property below writes both
		/// values but reads only this field, so CreateMemento saves the visibility that was
		/// requested.
		/// </summary>
		private bool visible=true;

		public SAPSToolStripMenuItemBase()
			: base()
		{
			InitializeComponent();
		}

		protected override void OnPaint(PaintEventArgs pe)
		{
			base.OnPaint(pe);
		}

		public virtual string ParameterName
		{
			get {return parameterName;}
			set {parameterName = value;}
		}

		public virtual string DocComponentName
		{
			get 
			{
				return docComponentName;
			}
			set 
			{
				// While the connection type is Internal, any assigned name is replaced by
				// "Server". Switching the type to Internal later also overwrites the name, and
				// switching away again does not restore it.
				if (docConnectionType == ConnectionType.Internal)
					docComponentName = "Server";
				else
					docComponentName = value;
			}
		}

		public virtual ConnectionType DocConnectionType
		{
			get {return docConnectionType;}

			set 
			{
				docConnectionType = value;

				if(docConnectionType == ConnectionType.Internal)
					docComponentName = "Server";
			}
		}

		public virtual ComponentType DocComponentType
		{
			get {return docComponentType;}
			set {docComponentType = value;}
		}

		public ItemCategory Category
		{
			get{ return category;}
			set{ category = value;}
		}

		public ABCCategory ABC_Category
		{
			get{ return abcCategory;}
			set{ abcCategory = value;}
		}

		public One23Category One23_Category
		{
			get{ return one23Category;}
			set{one23Category = value;}
		}

		public virtual ActionType ActionActivationType
		{
			get{ return actionActivationType;}
			set{ actionActivationType = value;}
		}

		public virtual string CustomActivateString
		{
			get{return customActivateString;}
			set{customActivateString = value;}
		}

		public virtual string CustomDeactivateString
		{
			get{return customDeactivateString;}
			set{customDeactivateString = value;}
		}

		public bool Visible
		{
			get{ return visible;}
			set
			{ 
				visible = value;
				base.Visible = value;
			}
		}
		
		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
		}

		public MenuItemMemento CreateMemento()
		{
			MenuItemMemento memento = new MenuItemMemento();
			memento.ActionActivationType = this.ActionActivationType;
			memento.CustomActivateString = this.CustomActivateString;
			memento.CustomDeactivateString = this.CustomDeactivateString;
			memento.Category = this.Category;
			memento.DocComponentName = this.DocComponentName;
			memento.DocComponentType = this.DocComponentType;
			memento.DocConnectionType = this.DocConnectionType;
			memento.ParameterName = this.ParameterName;
			memento.Text = this.Text;
			memento.Visible = Visible;
			memento.Font = this.Font;
			memento.Name = this.Name;
			memento.ABC_Category = this.ABC_Category;
			memento.One23_Category = this.One23_Category;

			// An item counts as an auto parent only when its drop-down holds at least one item;
			// the drop-down's Name becomes the file name the sub-menu is saved to and loaded from.
			if( this.DropDown != null && this.DropDown.Items.Count>0)
			{
				memento.IsAutoParent = true;
				memento.AutoMenuName = DropDown.Name;
			}
			else
				memento.IsAutoParent = false;

			memento.Tag = this.Tag;
			return memento;
		}
		
		/// <summary>
		/// DocConnectionType is applied before DocComponentName, so the saved name is kept unless
		/// the saved connection type is Internal.
		/// </summary>
		public void SetMemento(MenuItemMemento memento)
		{
			// Auto-parent data is not restored here; deserializeMenu attaches the sub-menu after
			// this call.
			this.ActionActivationType = memento.ActionActivationType;
			this.CustomActivateString = memento.CustomActivateString;
			this.CustomDeactivateString = memento.CustomDeactivateString;
			this.Category = memento.Category;
			this.DocConnectionType = memento.DocConnectionType;
			this.DocComponentName = memento.DocComponentName;
			this.DocComponentType = memento.DocComponentType;
			this.ParameterName = memento.ParameterName;
			this.Text = memento.Text;
			this.Visible = memento.Visible;
			this.Font = memento.Font;
			this.Name = memento.Name;
			this.Tag = memento.Tag;
			this.ABC_Category = memento.ABC_Category;
			this.One23_Category = memento.One23_Category;
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

    }
	
}


namespace ElteNo
{
	public class SapsMenuSerialization
	{
		/// <summary>
		/// Static because List search predicates receive only the element; callers store the value
		/// here just before each search, and all instances share it.
		/// </summary>
		static private ItemCategory currentCategory;

		public SapsMenuSerialization()
		{		
			// GetDirectoryName on the startup folder gives its parent, so a start folder App\bin
			// yields App\menus\; the fallback uses the executable's own folder, App\bin\menus\.
			menuPath =Path.GetDirectoryName(Application.StartupPath) + Path.DirectorySeparatorChar+ "menus" + Path.DirectorySeparatorChar;

			if( !Directory.Exists(menuPath))
			{
				menuPath = Path.GetDirectoryName(Application.ExecutablePath) + Path.DirectorySeparatorChar+ "menus" +Path.DirectorySeparatorChar;
			}

			if (!Directory.Exists(menuPath))
			{
				// Only a message is shown; menuPath keeps the fallback, which serializeMenu
				// creates on save.
				MessageBox.Show("Couldn't find " + menuPath);
			}
			//set the cultureInfo for the menu to en-US (because this is the source)
			CultureInfo source = CultureInfo.CreateSpecificCulture("en-US");
			//check if the source culture is not equals to the current culture
			if(Thread.CurrentThread.CurrentUICulture.Name != source.Name)
			{		
				//get culture name
				string cultureName = CultureInfo.CurrentUICulture.Name;
				//check if a folder of the current language exists in the defined menu folder
				if(Directory.Exists(menuPath + cultureName + "\\"))
				{
					//set new menu path to language specific path
					menuPath = menuPath + cultureName + "\\";
				}
			}
		}


		/// <summary>
		/// With an empty allMementoList the file's entries are copied as they are. Otherwise
		/// separators are appended at the end, and entries whose non-empty ParameterName is already
		/// present are skipped. Each other entry goes right after the last entry of its category,
		/// or after a new separator at the end if there is none. Example: [A(Drug), B(Blood)] plus
		/// C(Drug) gives [A, C, B]; adding D(Transfer) then gives [A, C, B, separator, D].
		/// </summary>
		public void appendDeserializedAutoMenu(  ref List<MenuItemMemento> allMementoList, string name )
		{
			XmlFileSerializer<List<MenuItemMemento>> deserializer = new XmlFileSerializer<List<MenuItemMemento>>();
			List<MenuItemMemento> mementoList = deserializer.Deserialize(menuPath + name + ".xml");

			if( allMementoList.Count == 0 )
				allMementoList.AddRange(mementoList);
			else
			{
				foreach( MenuItemMemento memento in mementoList )
				{
					if( memento.IsSeparator == true )
					{
						allMementoList.Add(memento);
						continue;
					}

					currentParameterName = memento.ParameterName;
					int index = allMementoList.FindIndex(MatchParameterName);
					if( index > -1 ) 
						continue;

					currentCategory = memento.Category;	
					index = allMementoList.FindLastIndex(MatchCategory);
					if( index > -1 )
						allMementoList.Insert(index+1, memento);					
					else
					{				
						MenuItemMemento newSeparator = new MenuItemMemento();
						newSeparator.IsSeparator = true;
						allMementoList.Add(newSeparator);
						allMementoList.Add(memento);
					}					
				}
			}
		}

		string menuPath = "";

		static private string currentParameterName;
		

		static private bool MatchCategory(MenuItemMemento memento)
		{
			if (memento.Category == currentCategory)
				return true;
			else
				return false;
		}

		static private bool MatchParameterName(MenuItemMemento memento)
		{
			if (memento.ParameterName == "")
				return false;

			if (memento.ParameterName == currentParameterName)
				return true;
			else				
				return false;
		}

		/// <summary>
		/// Uses culture-sensitive string.CompareTo; a null Text in the first argument throws.
		/// </summary>
		static int CompareMemento(MenuItemMemento memento1, MenuItemMemento memento2) 
		{
			return memento1.Text.CompareTo(memento2.Text);
		}

		/// <summary>
		/// A category with no entries adds nothing, not even a separator.
		/// </summary>
		private void addCategory(ref List<MenuItemMemento> newMementoList, List<MenuItemMemento> mementoList, ItemCategory category)
		{
			currentCategory = category;
			List<MenuItemMemento> addedCategories = mementoList.FindAll(MatchCategory);
			if (addedCategories.Count == 0)
				return;

			addedCategories.Sort(CompareMemento);

			newMementoList.AddRange(addedCategories);
			MenuItemMemento newSeparator = new MenuItemMemento();
			newSeparator.IsSeparator = true;
			newSeparator.Visible = true;
			newMementoList.Add(newSeparator);		
		}

		/// <summary>
		/// Keeps only these six categories, in this order. Entries of any other category are
		/// dropped, including separators from appendDeserializedAutoMenu, which keep the default
		/// category. Each non-empty group ends with a separator, so the result ends with one too.
		/// </summary>
		private List<MenuItemMemento> sortMementoList(List<MenuItemMemento> mementoList)
		{
			List<MenuItemMemento> newMementoList = new List<MenuItemMemento>();
			addCategory(ref newMementoList, mementoList, ItemCategory.Check);
			addCategory(ref newMementoList, mementoList, ItemCategory.Drug);
			addCategory(ref newMementoList, mementoList, ItemCategory.Intubate);
			addCategory(ref newMementoList, mementoList, ItemCategory.Treatment);
			addCategory(ref newMementoList, mementoList, ItemCategory.Blood);
			addCategory(ref newMementoList, mementoList, ItemCategory.Transfer);
			return newMementoList;
		}


		/// <summary>
		/// Appends to menuStrip without clearing it. Unlike in deserializeMenu, auto-parent entries
		/// get no sub-menu here.
		/// </summary>
		public void CreateDeserializedAutoMenu( ref ContextMenuStrip menuStrip, List<MenuItemMemento> mementoList)
		{
			mementoList = sortMementoList(mementoList);
			foreach (MenuItemMemento memento in mementoList)
			{
				if (memento.IsSeparator)
				{
					ToolStripItem menuSeparator = new ToolStripSeparator();
					menuStrip.Items.Add(menuSeparator);
				}
				else if (memento.IsHeading)
				{
					ToolStripItem heading = new SAPSHeadingMenuItem();
					heading.Text = memento.Text;
					heading.Font = memento.Font;
					menuStrip.Items.Add(heading);
				}
				else
				{
					ToolStripItem menuItem = new SAPSToolStripMenuItemBase();

					((SAPSToolStripMenuItemBase)menuItem).SetMemento(memento);

					menuStrip.Items.Add(menuItem);
				}
			}
		}


		/// <summary>
		/// Appends the entries of name.xml to menuStrip; a missing file throws when it is opened.
		/// Each auto-parent item gets its sub-menu loaded recursively from the file named by
		/// AutoMenuName, with the same noAutos flag.
		/// </summary>
		public void deserializeMenu( ref ContextMenuStrip menuStrip, String name, bool noAutos)
		{
			XmlFileSerializer<List<MenuItemMemento>> deserializer = new XmlFileSerializer<List<MenuItemMemento>>();

			List<MenuItemMemento> mementoList = deserializer.Deserialize(menuPath+ name +".xml");

			foreach (MenuItemMemento memento in mementoList)
			{
				if (memento.IsSeparator)
				{
					ToolStripItem menuItem = new ToolStripSeparator();
					menuStrip.Items.Add(menuItem);
				}
				else if (memento.IsHeading)
				{
					ToolStripItem menuItem = new SAPSHeadingMenuItem();
					menuItem.Text = memento.Text;
					menuItem.Font = memento.Font;
					menuStrip.Items.Add(menuItem);
				}
				else              
				{
					// With noAutos set, an auto parent of category Automatic is dropped together
					// with its sub-menu; other Automatic items stay.
					if (memento.IsAutoParent &&     noAutos && memento.Category == ItemCategory.Automatic)
						continue;

					ToolStripItem menuItem = new SAPSToolStripMenuItemBase();

					(menuItem as SAPSToolStripMenuItemBase).SetMemento(memento);

					menuStrip.Items.Add(menuItem);

					if (memento.IsAutoParent)
					{
						if (!noAutos || memento.Category != ItemCategory.Automatic)
						{
							ContextMenuStrip autoMenu = new ContextMenuStrip();
							// Naming the strip after its file lets serializeMenu, which saves by
							// strip name, write it back to the same file.
							autoMenu.Name = memento.AutoMenuName;
							deserializeMenu(ref autoMenu, memento.AutoMenuName, noAutos);

							(menuItem as SAPSToolStripMenuItemBase).DropDown = autoMenu;
							autoMenu.OwnerItem = menuItem;
						}
					}
				}

			}
		}

		/// <summary>
		/// Writes strip.Items to menuPath + strip.Name + ".xml", replacing any existing file. Each
		/// auto parent's sub-menu is written first to its own file, and the parent entry keeps only
		/// the sub-menu's name.
		/// </summary>
		public void serializeMenu( ContextMenuStrip strip)
		{
			List<MenuItemMemento> originalMementoList = new List<MenuItemMemento>();			

			foreach (ToolStripItem menuItem in strip.Items)
			{			
				MenuItemMemento memento = new MenuItemMemento();
								
				if (menuItem is SAPSHeadingMenuItem)
				{
					memento.IsHeading = true;
					memento.Text = menuItem.Text;
					memento.Visible = menuItem.Visible;
					memento.Font = menuItem.Font;
				}		
				else if (menuItem is SAPSToolStripMenuItemBase)
				{
					memento = (menuItem as SAPSToolStripMenuItemBase).CreateMemento();

					// The drop-down must be a ContextMenuStrip, as deserializeMenu attaches; any
					// other type throws on the cast.
					if (memento.IsAutoParent)
						serializeMenu((ContextMenuStrip)(menuItem as SAPSToolStripMenuItemBase).DropDown);
				}
				else if (menuItem is ToolStripSeparator)
				{
					memento.IsSeparator = true;
					memento.Visible = menuItem.Visible;
				}

				// An item of any other type is saved as a blank memento, which deserializeMenu
				// later reads back as a plain custom item.
				originalMementoList.Add(memento);
			}

			//Serializes the list to xml
			XmlFileSerializer<List<MenuItemMemento>> serializer = new XmlFileSerializer<List<MenuItemMemento>>();
			Directory.CreateDirectory(menuPath);

			serializer.Serialize(menuPath + strip.Name + ".xml", originalMementoList);
		}
	}

    /// <summary>
    /// Builds a new XmlSerializer for T on each call; StreamWriter replaces an existing file.
    /// </summary>
    public class XmlFileSerializer<T>
    {
        public T Deserialize(string path)
        {
            System.Xml.Serialization.XmlSerializer xmlDes =
        new System.Xml.Serialization.XmlSerializer(typeof(T));

            using (StreamReader sr = new StreamReader(path))
            {
                T item = (T)xmlDes.Deserialize(sr);

                return item;
            }

        }

        public void Serialize(string path, T item)
        {
            System.Xml.Serialization.XmlSerializer xmlSer = new System.Xml.Serialization.XmlSerializer(typeof(T));
            using (StreamWriter sw = new StreamWriter(path))
            {
                xmlSer.Serialize(sw, item);
            }
        }
    }
}
