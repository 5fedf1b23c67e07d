/*
 * Holds the data a menu item keeps when saved as XML. MenuItemMemento is a plain object of public
 * read-write properties that XmlSerializer can write and read, mirroring the settings of
 * SAPSToolStripMenuItemBase; MenuMemento pairs a name with a list of them. XmlSerializer cannot
 * write a Font, so the memento keeps it out of the XML and writes a nested record of name, size
 * and style in its place. SAPSHeadingMenuItem is the item type that marks headings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Drawing;

namespace ElteNo
{
    [Serializable]
    public class MenuMemento
    {
        List<MenuItemMemento> mementoList;
        public List<MenuItemMemento> MementoList
        {
            get { return mementoList; }
            set { mementoList = value; }
        }

        string name;
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
    }



    [Serializable]
    public class MenuItemMemento
    {
        /// <summary>
        /// Font has no parameterless constructor, so XmlSerializer cannot create one; this class
        /// carries the three values needed to rebuild it.
        /// </summary>
        public class XmlSerializableFont
        {
            private string m_fontName;
            public string FontName
            {
                get { return m_fontName; }
                set { m_fontName = value; }
            }

            private float m_fontSize;
            public float FontSize
            {
                get { return m_fontSize; }
                set { m_fontSize = value; }
            }

            private FontStyle m_fontStyle;
            public FontStyle FontStyle
            {
                get { return m_fontStyle; }
                set { m_fontStyle = value; }
            }

            public static XmlSerializableFont FromFont(Font font)
            {
                XmlSerializableFont XmlFont = new XmlSerializableFont();
                XmlFont.FontName = font.Name;
                XmlFont.FontSize = font.Size;
                XmlFont.FontStyle = font.Style;
                return XmlFont;
            }
            public Font ToFont()
            {
                return ToFont(this);
            }
            /// <summary>
            /// This Font constructor measures size in points, so a font made in another unit comes
            /// back with the same number read as points.
            /// </summary>
            public static Font ToFont(XmlSerializableFont xmlSerializableFont)
            {
                Font font = new Font(xmlSerializableFont.FontName, xmlSerializableFont.FontSize, xmlSerializableFont.FontStyle);
                return font;
            }
        }



        /// <summary>
        /// docComponentName and category start with the same defaults as in
        /// SAPSToolStripMenuItemBase, but visible starts false here, while it starts true there.
        /// </summary>
        protected String parameterName = "";
        protected string docComponentName = "Server";
        protected ItemCategory category = ItemCategory.Default;
        protected string customActivateString = "";
        protected string customDeactivateString = "";

        protected ConnectionType docConnectionType;
        protected ComponentType docComponentType;
        protected ActionType actionActivationType;
        protected ABCCategory abcCategory;
        protected One23Category one23Category;

        //Contents
        private bool visible;
        private string text;
        private bool isHeading;
        private bool isSeparator;

        private bool isAuto;
        private bool isAutoParent;
        private string autoMenuName;

        private string name; //menuitem-name
        private object tag;
        /// <summary>
        /// Every new memento starts with a generic sans-serif font of size 8, so XmlFont has a font
        /// to write even for separators that never set one.
        /// </summary>
        private Font font = new Font(FontFamily.GenericSansSerif, 8);

        //properties

        public virtual String ParameterName
        {
            get { return parameterName; }
            set { parameterName = value; }
        }
        public virtual string DocComponentName
        {
            get
            {
                return docComponentName;
            }
            set
            {
                // Same rule as on the menu item: while the connection type is Internal, the name
                // stays "Server".
                if (docConnectionType == ConnectionType.Internal)
                    docComponentName = "Server";
                else
                    docComponentName = value;
            }
        }
        public virtual ConnectionType DocConnectionType
        {
            get { return docConnectionType; }

            set
            {
                docConnectionType = value;

                if (docConnectionType == ConnectionType.Internal)
                    docComponentName = "Server";
            }
        }
        public virtual ComponentType DocComponentType
        {
            get { return docComponentType; }
            set { docComponentType = value; }
        }
        public ItemCategory Category
        {
            get { return category; }
            set { category = value; }
        }
        public ABCCategory ABC_Category
        {
            get { return abcCategory; }
            set { abcCategory = value; }
        }
        public One23Category One23_Category
        {
            get { return one23Category; }
            set { one23Category = value; }
        }
        public virtual ActionType ActionActivationType
        {
            get { return actionActivationType; }
            set { actionActivationType = value; }
        }
        public virtual string CustomActivateString
        {
            get { return customActivateString; }
            set { customActivateString = value; }
        }
        public virtual string CustomDeactivateString
        {
            get { return customDeactivateString; }
            set { customDeactivateString = value; }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }
        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        public bool IsHeading
        {
            get { return isHeading; }
            set { isHeading = value; }
        }
        public bool IsSeparator
        {
            get { return isSeparator; }
            set { isSeparator = value; }
        }
        public bool IsAuto
        {
            get { return isAuto; }
            set { isAuto = value; }
        }
        /// <summary>
        /// Set by CreateMemento when the item's drop-down is not empty; AutoMenuName then names the
        /// XML file of that sub-menu.
        /// </summary>
        public bool IsAutoParent
        {
            get { return isAutoParent; }
            set { isAutoParent = value; }
        }
        public string AutoMenuName
        {
            get { return autoMenuName; }
            set { autoMenuName = value; }
        }

        //menuitem-name
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        /// <summary>
        /// Kept out of the XML; XmlFont below stands in for it when writing and reading.
        /// </summary>
        [XmlIgnore]
        public Font Font
        {
            get
            {
                return font;
            }
            set
            {
                font = value;
            }
        }

        [XmlElement("XmlFont")]
        public XmlSerializableFont XmlFont
        {
            get
            {
                // A new object is built on each read, so changing it does not change Font; a null
                // Font throws here.
                return XmlSerializableFont.FromFont(this.Font);
            }
            set
            {
                // XmlSerializer assigns the element here, which rebuilds Font from the stored
                // name, size and style.
                Font = value.ToFont();
            }
        }

    }
}

namespace SAPSMenuItemsLib
{
    /// <summary>
    /// serializeMenu recognises headings by this type and saves only their text, visibility and
    /// font; deserializeMenu and CreateDeserializedAutoMenu create it for IsHeading entries.
    /// </summary>
    public class SAPSHeadingMenuItem : ToolStripMenuItem
    {
        public SAPSHeadingMenuItem()
            : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adds itself to the given container, so disposing the container disposes this item.
        /// </summary>
        public SAPSHeadingMenuItem(System.ComponentModel.IContainer container)
        {
            container.Add(this);

            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        private System.ComponentModel.IContainer components;
    }


}
