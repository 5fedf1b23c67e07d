/*
 * Paints WinForms drop-down menus through a ToolStripProfessionalRenderer subclass. A heading item
 * is drawn as a rounded box with an arrow tab on top, and the whole strip is clipped to that
 * outline. A shaded left margin is split at separators and shows one embedded category image per
 * group, and check marks get their own background. Each background paint first fixes separator
 * visibility and item sizes, then rebuilds the outline paths only when the strip size changes. The
 * margin pass fills its bands and bevel before drawing the images. Text rendering resizes lone
 * items between 22 and 32 pixels. The instance keeps the cached paths, the size they were built
 * for, and the loaded images across paint calls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Resources;
using System.IO;
using System.Xml.XPath;
using System.Xml.Serialization;
using SAPSMenuItemsLib;

namespace ElteNo
{
    public class SAPSMenuRenderer : ToolStripProfessionalRenderer
    {
        /// <summary>
        /// Check-mark geometry: OnRenderItemCheck places the check image checkMarkOffset pixels
        /// left of the default image rectangle's right edge.
        /// </summary>
        public const int checkMargin = 20;
        public const int checkMarkOffset = 4;
        public const int checkMarkWidth = 20;

        /// <summary>
        /// Added to imageMargin this gives the 48 pixel left margin (39 + 9) excluded from item
        /// backgrounds; it is also how far right of the arrow's left base point the heading arrow
        /// tip sits.
        /// </summary>
        public const int imageMarginError = 9;
        public const int     imageMargin = 39;
        /// <summary>
        /// Used both as the width of the check image rectangle and as the x position of heading
        /// text.
        /// </summary>
        public const int imageScalingHeight = 16;

        /// <summary>
        /// Distance of the heading arrow's base from the left edge, and the gap kept between a
        /// submenu arrow and the item's right edge.
        /// </summary>
        public const int arrowOffset = 20;
        public const int arrowWidth = 18;
        public int ArrowHeight
        {
            get { return arrowHeight; }
            set { arrowHeight = value; }
        }

        /// <summary>
        /// Height of the arrow tab above the heading; with defaults a heading item is made at least
        /// 30 + 22 + 5 = 57 pixels tall, and both outlines are shifted down by this amount.
        /// </summary>
        public int arrowHeight = 22;

        public const int headingHeight = 30;
        private Color headingColor = Color.LightGray;
        private Color headingBorderColor = Color.FromArgb(88, 88, 88);
        private Color headingTextColor = Color.FromArgb(35,31,32);

        private Color marginColor = Color.LightGray;

        public const int headingToMenuMargin = 5;

        /// <summary>
        /// Strip size for which boundsPath and itemPath were last built; the paths are rebuilt only
        /// when the size changes or the strip has no Region.
        /// </summary>
        private Size lastSize;
        /// <summary>
        /// Outline of the whole menu including the arrow tab; it becomes the strip's Region on
        /// every heading paint.
        /// </summary>
        private System.Drawing.Drawing2D.GraphicsPath boundsPath;
        /// <summary>
        /// Outline of the heading box with its arrow tab; filled with headingColor and stroked with
        /// headingBorderColor.
        /// </summary>
        private System.Drawing.Drawing2D.GraphicsPath itemPath;
        /// <summary>
        /// Images keyed by full manifest resource name, loaded once and kept for the renderer's
        /// lifetime; names whose resource is missing are not stored.
        /// </summary>
        private Dictionary<string, Image> imageCache = new Dictionary<string, Image>();

        public SAPSMenuRenderer()
        {
            
        }

        /// <summary>
        /// Hides leading, repeated and trailing separators. The first pass hides any separator seen
        /// before a visible item or right after another separator, and collects the others. Hidden
        /// non-separator items do not reset lastWasSeparator, so separators on both sides of a
        /// hidden item count as repeated. For example, for [Sep, A, Sep, hidden B, Sep, C, Sep] the
        /// first and third are hidden, the second stays, and the last is collected but then hidden
        /// in the second pass as trailing.
        /// </summary>
        public void updateSeparators( System.Windows.Forms.ToolStrip menu )
        {
            if (menu == null)
                return;
            ToolStripItemCollection items = menu.Items;
            if (items == null)
                return;
            bool lastWasSeparator = false;
            bool bLastItemOfPreHeadingSection = true;
            ToolStripItem lastVisibleNonSeparatorItem = null;
            Stack<ToolStripItem> items2 = new Stack<ToolStripItem>(100);
            // First pass - hide leading and repeated separators
            foreach (ToolStripItem o in items)
            {
                if (o is ToolStripSeparator)
                {
                    // Hidden separators are tested here as well, so a separator hidden on an
                    // earlier paint can be collected again and re-shown once items around it
                    // become visible.
                    if (lastWasSeparator || bLastItemOfPreHeadingSection)
                    {
                        o.Visible = false;
                    }
                    else
                    {
                        // Holds either the last visible item or the last collected separator; when
                        // the loop ends on a separator, that separator is the trailing one.
                        lastVisibleNonSeparatorItem = o;
                        items2.Push(o);
                    }
                    lastWasSeparator = true;
                }
                else if (o.Visible)
                {
                    lastWasSeparator = false;
                    bLastItemOfPreHeadingSection = false;
                    lastVisibleNonSeparatorItem = o;
                }
            }
            // Every collected separator is made visible again except the trailing one, which
            // undoes hiding from earlier paints.
            while (items2.Count > 0)
            {
                ToolStripItem item = items2.Pop();
                if (lastVisibleNonSeparatorItem is ToolStripSeparator && item == lastVisibleNonSeparatorItem)
                {
                    item.Visible = false;
                }
                else
                {
                    item.Visible = true;
                }
            }
        }


        /// <summary>
        /// Left empty so the base renderer draws no border; the heading outline is drawn in
        /// OnRenderToolStripBackground.
        /// </summary>
        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            // Separator visibility is settled before widths and heading shapes are computed, so
            // hidden separators are not laid out or painted.
            updateSeparators(e.ToolStrip);
             
            // Make sure menu items are at least as wide as the menu's minimum width
            int maxWidth = 0;
            // Menu items of the library base type are widened whether visible or not; heading
            // items only when visible.
            foreach (ToolStripItem item in e.ToolStrip.Items)
            {
                if (item is SAPSToolStripMenuItemBase || (item is SAPSHeadingMenuItem && item.Visible))
                {
                    // maxWidth is reset per item, not accumulated: an item 150 wide in a strip
                    // whose MinimumSize width is 200 gets AutoSize turned off and width 200, while
                    // wider items keep their own width.
                    maxWidth = item.Bounds.Width;
                    if (maxWidth < e.ToolStrip.MinimumSize.Width)
                    {
                        maxWidth = e.ToolStrip.MinimumSize.Width;
                        item.AutoSize = false;
                        item.Width = maxWidth;
                    }

                    if (item is SAPSHeadingMenuItem)
                    {
                        
                        // Makes room for the heading box plus the arrow tab above it and the
                        // margin below it.
                        if (item.Size.Height < headingHeight + arrowHeight + headingToMenuMargin)
                        {
                            item.Height = headingHeight + arrowHeight + headingToMenuMargin;
                        }
                    }

                    if (item is SAPSHeadingMenuItem)
                    {
                        Rectangle affectedBounds = e.AffectedBounds;
                        // Paths are rebuilt only for a new strip size or a strip without a Region;
                        // otherwise the cached paths from the previous paint are reused.
                        if (!affectedBounds.Size.Equals(lastSize) || e.ToolStrip.Region == null)
                        {
                            lastSize = affectedBounds.Size;

                            // The heading box spans the strip's width. Its height is the heading
                            // item height minus 5, shifted down by arrowHeight. For a 57 pixel
                            // heading this gives a box 30 tall starting 22 pixels below the strip
                            // top.
                            Rectangle itemBounds = e.AffectedBounds;


                            // Item slightly down
                            itemBounds.Height = item.Bounds.Height - 5;
                            itemBounds.Width -= 1;
                            itemBounds.Y += arrowHeight;
                            itemBounds.Height -= arrowHeight;

                            // Whole menu slightly down
                            affectedBounds.Y += arrowHeight;
                            affectedBounds.Height -= arrowHeight;

                            // HEADING SHAPE
                            boundsPath = new System.Drawing.Drawing2D.GraphicsPath();
                            itemPath = new System.Drawing.Drawing2D.GraphicsPath();

                            // Corner radius for the top-left and top-right arcs; the bottom
                            // corners of both outlines are square.
                            int roundRadius = 5;
                            Size roundSize = new Size(roundRadius * 2, roundRadius * 2);

                            // item

                            itemPath.AddArc(new Rectangle(itemBounds.Location, roundSize), 180, 90);
                            itemPath.AddLine(itemBounds.Left + roundRadius,
                                             itemBounds.Y,
                                             itemBounds.X + arrowOffset,
                                             itemBounds.Y);
                            // The tip's y is the box top minus arrowHeight, undoing the earlier
                            // shift so the tip touches the top of the painted area.
                            itemPath.AddLine(itemBounds.Left + arrowOffset,
                                             itemBounds.Y,
                                             itemBounds.Left + arrowOffset + imageMarginError,
                                             itemBounds.Y - arrowHeight);
                            itemPath.AddLine(itemBounds.Left + arrowOffset + imageMarginError,
                                             itemBounds.Y - arrowHeight,
                                             itemBounds.X + arrowOffset + arrowWidth,
                                             itemBounds.Y);
                            itemPath.AddLine(itemBounds.Left + arrowOffset + arrowWidth,
                                             itemBounds.Y,
                                             itemBounds.Size.Width - roundRadius,
                                             itemBounds.Y);
                            itemPath.AddArc(new Rectangle(new Point(itemBounds.Right - roundSize.Width, itemBounds.Y), roundSize), 270, 90);
                            itemPath.AddLine(itemBounds.Right, itemBounds.Y + roundRadius, itemBounds.Right, itemBounds.Bottom);
                            itemPath.AddLine(itemBounds.Right, itemBounds.Bottom, itemBounds.Left, itemBounds.Bottom);
                            itemPath.AddLine(itemBounds.Left, itemBounds.Bottom, itemBounds.Left, itemBounds.Y + roundRadius);

                            // Bounds - rectangle

                            boundsPath.AddArc(new Rectangle(affectedBounds.Location, roundSize), 180, 90);
                            boundsPath.AddLine(affectedBounds.Left + roundRadius,
                                               affectedBounds.Y,
                                               affectedBounds.X + arrowOffset,
                                               affectedBounds.Y);
                            boundsPath.AddLine(affectedBounds.Left + arrowOffset,
                                               affectedBounds.Y,
                                               affectedBounds.Left + arrowOffset + imageMarginError,
                                               affectedBounds.Y - arrowHeight);
                            boundsPath.AddLine(affectedBounds.Left + arrowOffset + imageMarginError,
                                               affectedBounds.Y - arrowHeight,
                                               affectedBounds.X + arrowOffset + arrowWidth,
                                               affectedBounds.Y);
                            boundsPath.AddLine(affectedBounds.Left + arrowOffset + arrowWidth,
                                               affectedBounds.Y,
                                               affectedBounds.Size.Width - roundRadius,
                                               affectedBounds.Y);
                            boundsPath.AddArc(new Rectangle(new Point(affectedBounds.Right - roundSize.Width, affectedBounds.Y), roundSize), 270, 90);
                            boundsPath.AddLine(affectedBounds.Right, affectedBounds.Y + roundRadius, affectedBounds.Right, affectedBounds.Bottom);
                            boundsPath.AddLine(affectedBounds.Right, affectedBounds.Bottom, affectedBounds.Left, affectedBounds.Bottom);
                            boundsPath.AddLine(affectedBounds.Left, affectedBounds.Bottom, affectedBounds.Left, affectedBounds.Y + roundRadius); 
                        }
                        // Antialiasing smooths the arcs and diagonal arrow edges of the outline.
                        e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                        using (Brush bkgBrush = new SolidBrush(headingColor))
                        {
                            e.Graphics.FillPath(bkgBrush, itemPath);
                        }

                        using (Pen borderPen = new Pen(headingBorderColor))
                        {
                            e.Graphics.DrawPath(borderPen, itemPath);
                        }
                        // Assigning the Region clips the strip window to the outline, hiding the
                        // strip area on either side of the arrow tab and outside the rounded top
                        // corners.
                        Region boundsRegion = new Region(boundsPath);
                        e.ToolStrip.Region = boundsRegion;

                        // text and images are handled by OnRenderItemText and OnRenderItemCheck
                    }
                }
            }
        }

        /// <summary>
        /// Paints the left image margin as bands separated at each visible separator, then adds a
        /// bevel and category images over it. The band rectangle is the margin narrowed by 20
        /// pixels and starts just below a heading. Each band stops one pixel before a separator's
        /// middle row and the next starts one after it. For a separator spanning rows 100 to 106
        /// (middle 103), the band above ends at row 101 and the next starts at row 104.
        /// </summary>
        protected override void OnRenderImageMargin(ToolStripRenderEventArgs e)
        {
            int numSeparatorsBeforeThisOne = 0;
            Rectangle r = e.AffectedBounds;
            r.Width -= 20;
            ToolStripSeparator previousSep = null;

            foreach (ToolStripItem item in e.ToolStrip.Items)
            {
                if (item.Visible)
                {
                    if (item is SAPSHeadingMenuItem)
                    {
                        // Moves the band's top to 5 pixels above the heading's bottom, the same 5
                        // pixel inset used for the heading box height, and shrinks the height by
                        // the same amount.
                        int diff = item.Bounds.Bottom - 5 - r.Y;
                        r.Y = item.Bounds.Bottom - 5;
                        r.Height -= diff;
                    }
                    else
                    {
                        if (item is ToolStripSeparator)
                        {
                            if (previousSep == null)
                            {
                                // The first band starts one row below the margin top, or below the
                                // heading if one was seen.
                                int y = r.Y;
                                y++;
                                int midHeightThisOne = (item.Bounds.Bottom - item.Bounds.Top) / 2 + item.Bounds.Top;
                                midHeightThisOne -= 1;
                                Rectangle r2 = new Rectangle(r.X, y, r.Width, midHeightThisOne - y);
                                SolidBrush lBrush = new SolidBrush(marginColor);
                                e.Graphics.FillRectangle(lBrush, r2);
                                lBrush.Dispose();
                            }
                            else
                            {
                                int midHeightPrevOne = (previousSep.Bounds.Bottom - previousSep.Bounds.Top) / 2 + previousSep.Bounds.Top;
                                midHeightPrevOne += 1;
                                int midHeightThisOne = (item.Bounds.Bottom - item.Bounds.Top) / 2 + item.Bounds.Top;
                                midHeightThisOne -= 1;
                                int h = midHeightThisOne - midHeightPrevOne;
                                // When two separators are too close to leave a positive gap, this
                                // separator is skipped without becoming previousSep, so the next
                                // band is measured from the earlier separator.
                                if (h < 0)
                                {
                                    continue;
                                }
                                Rectangle r2 = new Rectangle(r.X, midHeightPrevOne, r.Width, h);
                                SolidBrush lBrush = new SolidBrush(marginColor);
                                e.Graphics.FillRectangle(lBrush, r2);
                                lBrush.Dispose();
                            }

                            ++numSeparatorsBeforeThisOne;
                            previousSep = (ToolStripSeparator)item;
                        }
                    }
                }
            }
            // The last band runs from just below the last counted separator's middle to one row
            // above the margin bottom; with no separators it starts at row 1.
            int midHeight = 0;
            if (previousSep != null)
            {
                midHeight = (previousSep.Bounds.Bottom-previousSep.Bounds.Top)/2 + previousSep.Bounds.Top;
            }
            else
            {
                midHeight = 0;
            }
            midHeight += 1;
            int h2 = r.Bottom;
            h2 -= 1;
            int h3 = h2 - midHeight;
            Rectangle r3 = new Rectangle(r.X,midHeight,r.Width, h3);
            SolidBrush lBrush3 = new SolidBrush(marginColor);
            e.Graphics.FillRectangle(lBrush3, r3);

            // The bevel and images are drawn after the bands so they lie on top of the flat fill.
            applyBevel(e.Graphics, r);

            RenderImageMarginImages(e);
        }

        /// <summary>
        /// Draws 4 pixel translucent gradient strips along the edges of rect. The bottom and right
        /// strips shade from transparent to 180-alpha dark gray. The top and left strips fade from
        /// 180-alpha white to transparent. Horizontal positions come from 0 and the width, not
        /// rect.X, so the strips line up with rect only when it starts at x 0.
        /// </summary>
        private void applyBevel(Graphics g, Rectangle rect)
        {
            int w = rect.Width;
            int h = rect.Height;
            int th = 4;
            int a1 = 0;
            int a2 = 180;
            int k = 80;
            int mm = 255;
            Color cTop = Color.FromArgb(a1, mm, mm, mm);
            Color cTopi = Color.FromArgb(a2, mm, mm, mm);

            //shadow
            Color cBottom = Color.FromArgb(a1, k, k, k);
            Color cBottomi = Color.FromArgb(a2, k, k, k);

            LinearGradientBrush br;
            Rectangle rr;

            Graphics lg = g;
            Size s = new Size(w, th);
            Size s2 = new Size(th, h);

            // The bottom and right gradients are laid over 6 pixels, but the filled rectangles are
            // inflated inward by one pixel on each side, so 4 pixels are painted with the ends of
            // the gradient cut off.
            s += new Size(0, 2);
            s2 += new Size(2, 0);

            //bottom
            rr = new Rectangle(new Point(0, rect.Y+h - th), s);
            br = new LinearGradientBrush(rr, cBottom, cBottomi, LinearGradientMode.Vertical);
            rr.Inflate(0, -1);
            lg.FillRectangle(br, rr);
            //right
            rr = new Rectangle(new Point(w - th, rect.Y+0), s2);
            br = new LinearGradientBrush(rr, cBottom, cBottomi, LinearGradientMode.Horizontal);
            rr.Inflate(-1, 0);
            lg.FillRectangle(br, rr);

            // Sizes return to 4 pixels for the top and left highlight strips, which use the full
            // gradient length.
            s -= new Size(0, 2);
            s2 -= new Size(2, 0);
            //top
            rr = new Rectangle(new Point(0, rect.Y+0), s);
            br = new LinearGradientBrush(rr, cTopi, cTop, LinearGradientMode.Vertical);
            lg.FillRectangle(br, rr);
            //left
            rr = new Rectangle(new Point(0, rect.Y+0), s2);        
            br = new LinearGradientBrush(rr, cTopi, cTop, LinearGradientMode.Horizontal);
            lg.FillRectangle(br, rr);
            br.Dispose();
        }
        /// <summary>
        /// Draws one 48 pixel wide category image per separator-delimited group. leftUpper moves to
        /// an item only when its category differs from the current one. Because currentCategory is
        /// not reset at a separator, a group whose first category equals the previous group's keeps
        /// the older leftUpper, and its rectangle starts higher. itemsInCategory counts every
        /// library item since the last separator, even across category changes.
        /// </summary>
        protected void RenderImageMarginImages(ToolStripRenderEventArgs e)
        {
            ItemCategory currentCategory = ItemCategory.Default;
            Point leftUpper = new Point(0,0);
            int width = 48;
            ToolStripItem lastItem = null;
            ToolStripSeparator lastSeparator = null;

            int itemsInCategory = 0;
            foreach (ToolStripItem item in e.ToolStrip.Items)
            {
                if (item.Visible)
                {
                    lastItem = item;
                    if (item is SAPSToolStripMenuItemBase)
                    {
                        itemsInCategory++;
                        SAPSToolStripMenuItemBase sItem = (SAPSToolStripMenuItemBase)item;
                        ItemCategory category = sItem.Category;
                        if (category != currentCategory)
                        {
                            currentCategory = category;
                            // New image needed, mark the upper-left point
                            leftUpper = item.Bounds.Location;
                        }
                    }
                    else if (item is ToolStripSeparator)
                    {
                        // The group's rectangle reaches the separator's bottom, and the image is
                        // centred in it.
                        lastSeparator = (ToolStripSeparator)item;
                        // At each separator, draw the previous category image
                        Size lSize = new Size(width, item.Bounds.Bottom - leftUpper.Y);
                        Rectangle imageRect = new Rectangle(leftUpper,lSize);
                        drawImageForCategory(e.Graphics, imageRect, currentCategory, itemsInCategory);
                        itemsInCategory = 0;
                    }
                }
            }

            // The final group starts just below the last visible separator; with none, it keeps
            // the leftUpper found in the loop.
            if (lastSeparator != null)
            {
                leftUpper = new Point(lastSeparator.Bounds.X, lastSeparator.Bounds.Bottom);
            }

            // An empty or fully hidden strip has no final group to draw.
            if (lastItem == null)
                return;

            // Last need to be drawn as well
            Size lastSize = new Size(width, lastItem.Bounds.Bottom - leftUpper.Y);
            Rectangle lastImageRect = new Rectangle(leftUpper, lastSize);
            drawImageForCategory(e.Graphics, lastImageRect, currentCategory, itemsInCategory);
        }

        /// <summary>
        /// Centres the category image in rect at its native size, clipped to rect's height. A
        /// rectangle exactly 32 tall, as for a lone item enlarged by OnRenderItemText, is treated
        /// as 36 before centring. The image is then raised 2 pixels. For a 48 wide rectangle at x 0
        /// and a 32 wide image, the left edge is 24 - 16 = 8. Negative positions are clamped to 0.
        /// </summary>
        private void drawImageForCategory(Graphics g, Rectangle rect, ItemCategory category, int itemsInCategory)
        {
            string imageName = ItemCategoryToImageName(category);
            // The Empty category maps to an empty name and gets no image; the check also keeps
            // getImageByName from taking a substring of an empty string.
            if (imageName == "")
                return;
            Image img = getImageByName(imageName, itemsInCategory);
            if (img == null)
                return;
            int imgWidth = (int)(img.PhysicalDimension.Width);
            int imgHeight = (int)(img.PhysicalDimension.Height);
            if (rect.Height == 32)
            {
                rect.Height += 4;
            }
            if (imgHeight > rect.Height)
                imgHeight = rect.Height;

            int imgLeft = rect.Width / 2 + rect.Left - imgWidth / 2;
            if (imgLeft < 0)
                imgLeft = 0;
            int imgTop = rect.Top + rect.Height / 2 - imgHeight / 2 - 2;
            if (imgTop < 0)
                imgTop = 0;

            g.DrawImageUnscaledAndClipped(img, 
                new Rectangle(imgLeft, imgTop, imgWidth, imgHeight));
        }

        /// <summary>
        /// Maps a category to a base resource name whose last character is read by getImageByName
        /// as the number of image variants. Categories not listed fall back to the first value,
        /// whose last character is not a digit, so they use variant 1.
        /// </summary>
        private string ItemCategoryToImageName(ItemCategory category)
        {
            string result = "initial_assessment";
            switch (category)
            {
                case ItemCategory.Check: result = "check_symbol_1"; break;
                case ItemCategory.Drug: result = "drug_symbol_2"; break;
                case ItemCategory.Intubate: result = "intubation_symbol_1"; break;
                case ItemCategory.Blood: result = "blood_symbol_2"; break;
                case ItemCategory.Treatment: result = "treatment_symbol_1"; break;
                case ItemCategory.Transfer: result = "transfer_symbol_1"; break;
                case ItemCategory.Automatic: result = "Automatic-events_symbol_1"; break;
                case ItemCategory.Initial_Assessment: result = "initial_assessment_3"; break;
                case ItemCategory.Airway: result = "airway_3"; break;
                case ItemCategory.Breathing: result = "airway_3"; break;
                case ItemCategory.Circulation: result = "ecg_4"; break;
                case ItemCategory.Disability: result = "spineboard_3"; break;
                case ItemCategory.Environment: result = "examine_6"; break;
                case ItemCategory.Medication: result = "drugs_4"; break;
                case ItemCategory.Other: result = "laying_man_3"; break;
                case ItemCategory.Intubation: result = "intubation_4"; break;
                case ItemCategory.Oxygen_Therapy: result = "oxygen_therapy_4"; break;
                case ItemCategory.Ecg: result = "ecg_4"; break;
                case ItemCategory.Capnometer: result = "capnometer_2"; break;
                case ItemCategory.Blood_pressure: result = "blood_pressure_4"; break;
                case ItemCategory.Blood_sample: result = "blood_sample_4"; break;
                case ItemCategory.Spineboard: result = "spineboard_3"; break;
                case ItemCategory.Cricoid: result = "cricoid_6"; break;
                case ItemCategory.Suction: result = "suction_3"; break;
                case ItemCategory.Urinary_catheter: result = "urinary_catheter_3"; break;
                case ItemCategory.Bed: result = "bed_3"; break;
                case ItemCategory.Marking: result = "Automatic-events_symbol_1_1"; break;
                case ItemCategory.Empty: result = ""; break;
                case ItemCategory.Default: result = "initial_assessment_3"; break;
            }
            return result;
        }
        
        /// <summary>
        /// Builds the resource name from the base name and the group's item count, capped at the
        /// variant count taken from the base name's last digit. For "drugs_4" and 6 items the count
        /// is capped to 4, giving "SAPSMenuItemsLib.Resources.drugs_4_4.png". A non-digit last
        /// character means one variant. A group with no library items asks for variant 0.
        /// </summary>
        private Image getImageByName(string imageName, int itemsInCategory)
        {
            string sNumVisibleItems = imageName.Substring(imageName.Length - 1);
            int numVisibleItems = 1;
            if (!int.TryParse(sNumVisibleItems, out numVisibleItems))
            {
                numVisibleItems = 1;
            }
            if (itemsInCategory > numVisibleItems)
                itemsInCategory = numVisibleItems;
            imageName = "SAPSMenuItemsLib.Resources." + imageName + "_" + itemsInCategory + ".png";
            Image cached;
            // Only successfully loaded images are cached, so a missing resource is looked up again
            // on every paint.
            if (imageCache.TryGetValue(imageName, out cached))
                return cached;
            // The resource is read from the assembly that defines this object's runtime type, so a
            // subclass in another assembly looks in its own resources.
            Stream stream = GetType().Module.Assembly.GetManifestResourceStream(imageName);
            Image result = null;
            if (stream != null)
                result = Image.FromStream(stream);
            else
            {
                return null;
            }
            imageCache[imageName] = result;
            return result;
        }

        protected override void OnRenderSeparator(ToolStripSeparatorRenderEventArgs e)
        {
                DrawMenuSeparator( e );
        }

        /// <summary>
        /// Virtual so that a subclass can replace the separator look. Horizontal separators are
        /// drawn at mid-height from x 48, the right edge of the image margin, to the item's right
        /// edge. Vertical ones are drawn as a line down the middle covering the middle half of the
        /// height.
        /// </summary>
        public virtual void DrawMenuSeparator(ToolStripSeparatorRenderEventArgs e )
        {
            Color MenuText = System.Drawing.Color.Gray;
            
            if (e.Vertical)
            {
                e.Graphics.DrawLine(new Pen(MenuText), e.Item.Width / 2, e.Item.Height / 4, e.Item.Width / 2, e.Item.Height / 2 + e.Item.Height / 4);
            }
            else
            {
                e.Graphics.DrawLine(new Pen(MenuText), 48, e.Item.Height / 2, e.Item.Width, e.Item.Height / 2);
            }
        }

        /// <summary>
        /// Item highlights start one pixel past the 48 pixel image margin, leaving the category
        /// images uncovered; a 200 wide item gets a highlight at x 49, 150 wide. Heading items get
        /// no background, since their box is drawn with the strip background. Drop-down items that
        /// are selected get a 100-alpha fill of the selected color, but only when enabled, and a
        /// border in every case. Unselected items are filled only when their BackColor differs from
        /// the owner's and they have no background image.
        /// </summary>
        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            ToolStripItem item = e.Item;
            Graphics g = e.Graphics;
            Rectangle bounds = new Rectangle(Point.Empty, item.Size);
            bounds.X = bounds.X + imageMargin + imageMarginError + 1;
            bounds.Width = bounds.Width - (imageMargin + imageMarginError) - 2;
            if (item is SAPSHeadingMenuItem)
            {
                return;
            }

            if (bounds.Width != 0 && bounds.Height != 0)
            {

                if (item.IsOnDropDown)
                {
                    if (item.Selected)
                    {
                        Color borderColor = ColorTable.MenuItemBorder;
                        if (item.Enabled)
                        {

                            // Both gradient stops are the same color, so the result is a flat
                            // translucent fill.
                            Color gradientColor1 = Color.FromArgb(100, ColorTable.MenuItemSelected);
                            Color gradientColor2 = Color.FromArgb(100, ColorTable.MenuItemSelected);
                            LinearGradientBrush lBrush = new LinearGradientBrush(
                                bounds, gradientColor1,
                                gradientColor2, LinearGradientMode.Vertical);
                            e.Graphics.FillRectangle(lBrush, bounds);
                            lBrush.Dispose();
                        }
                        using (Pen borderPen = new Pen(borderColor))
                        {
                            g.DrawRectangle(borderPen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
                        }
                    }
                    else
                    {
                        Rectangle fillRect = bounds;
                        if (item.BackgroundImage == null)
                        {
                            if ((item.Owner != null) && item.BackColor != item.Owner.BackColor && !(item is SAPSHeadingMenuItem))
                            {
                                using (Brush br = new SolidBrush(item.BackColor))
                                {
                                    g.FillRectangle(br, fillRect);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Top-level items that are pressed get no background from this method.
                    if (!item.Pressed)
                    {

                        if (item.Selected)
                        {
                            Color borderColor = ColorTable.MenuItemBorder;
                            if (item.Enabled)
                            {

                                using (Brush mnuBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
                                                                                                            bounds, ColorTable.MenuItemSelectedGradientBegin,
                                                                                                            ColorTable.MenuItemSelectedGradientEnd, System.Drawing.Drawing2D.LinearGradientMode.Vertical))
                                {
                                    g.FillRectangle(mnuBrush, bounds);
                                }
                            }
                            using (Pen borderPen = new Pen(borderColor))
                            {
                                g.DrawRectangle(borderPen, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
                            }
                        }
                        else
                        {
                            Rectangle fillRect = bounds;
                            if (item.BackgroundImage == null)
                            {
                                if ((item.Owner != null) && item.BackColor != item.Owner.BackColor)
                                {
                                    using (Brush br = new SolidBrush(item.BackColor))
                                    {
                                        g.FillRectangle(br, fillRect);
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Moves the submenu arrow so its right edge sits arrowOffset pixels inside the item's
        /// right edge; for a 200 wide item and a 10 wide arrow, x becomes 170.
        /// </summary>
        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            Rectangle r = e.ArrowRectangle;
            r.X = e.Item.Width - r.Width - arrowOffset;
            e.ArrowRectangle = r;
            base.OnRenderArrow(e);
        }

        /// <summary>
        /// Counts the item plus the visible non-heading items between the nearest separators before
        /// and after it. Separators stop the scan even when hidden, and headings and hidden items
        /// are passed over. A heading always counts as 1. If the item is not in the strip, IndexOf
        /// gives -1 and only the forward scan from index 0 runs.
        /// </summary>
        private int getNumVisibleItemsInCategory(ToolStrip toolstrip, ToolStripItem item)
        {
            int indexOfItem = toolstrip.Items.IndexOf(item);
            int indexOfNextItem = indexOfItem + 1;
            int numVisible = 1;
            if (item is SAPSHeadingMenuItem)
            {
                return 1;
            }
            while(indexOfNextItem <= toolstrip.Items.Count - 1)
            {
                ToolStripItem toolstripItem = toolstrip.Items[indexOfNextItem];
                if (toolstripItem is ToolStripSeparator)
                    break;
                else if (toolstripItem is SAPSHeadingMenuItem)
                {
                    indexOfNextItem++;
                    continue;
                }
                else if (!toolstripItem.Visible)
                {
                    indexOfNextItem++;
                    continue;
                }
                else
                {
                    numVisible++;
                    indexOfNextItem++;
                }
            }
            indexOfNextItem = indexOfItem - 1;
            while (indexOfNextItem > -1)
            {
                ToolStripItem toolstripItem = toolstrip.Items[indexOfNextItem];
                if (toolstripItem is ToolStripSeparator)
                    break;
                else if (toolstripItem is SAPSHeadingMenuItem)
                {
                    indexOfNextItem--;
                    continue;
                }
                else if (!toolstripItem.Visible)
                {
                    indexOfNextItem--;
                    continue;
                }
                else
                {
                    numVisible++;
                    indexOfNextItem--;
                }
            }
            return numVisible;
        }

        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            // A lone item in its group grows from 22 to 32 pixels with AutoSize off, which gives
            // its category image room. An item that is no longer alone shrinks back from 32 to 22.
            // Other heights are left alone.
            if (getNumVisibleItemsInCategory(e.ToolStrip, e.Item) == 1)
            {
                e.Item.AutoSize = false;
                if (e.Item.Size.Height == 22)
                {
                    e.Item.Height = 32;
                }
            }
            else if (e.Item.Size.Height == 32)
            {
                e.Item.Height = 22;
            }

            // Text in items taller than 22 pixels is moved down 5 pixels. Heading text goes to x
            // 16, 4 pixels below the arrow tab, in headingTextColor.
            if (e.Item.Bounds.Height > 22)
            {
                Rectangle r = new Rectangle(new Point(e.TextRectangle.X, e.TextRectangle.Y + 5), e.TextRectangle.Size);
                Color textColor = e.TextColor;

                if (e.Item is SAPSHeadingMenuItem)
                {
                    r.X = imageScalingHeight;
                    r.Y = e.TextRectangle.Y + arrowHeight + 4;
                    textColor = headingTextColor;
                }

                ToolStripItemTextRenderEventArgs newArgs = new ToolStripItemTextRenderEventArgs(e.Graphics,
                    e.Item, e.Text, r, textColor, e.TextFont, e.TextFormat);
                // Heading text is drawn by DoRenderItemText so that headingTextColor is kept even
                // when the heading is disabled.
                if (e.Item is SAPSHeadingMenuItem)
                    DoRenderItemText(newArgs);
                else
                    base.OnRenderItemText(newArgs);
            }
            else
                base.OnRenderItemText(e);
        }

        /// <summary>
        /// Draws item text directly. Non-heading items are greyed when disabled. Vertical text is
        /// drawn into a bitmap sized with width and height swapped, then rotated 90 or 270 degrees
        /// and drawn into the text rectangle. Horizontal text, or an empty rectangle, is drawn
        /// straight to the target graphics.
        /// </summary>
        protected virtual void DoRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            ToolStripItem item = e.Item;
            Graphics g = e.Graphics;
            Color textColor = e.TextColor;
            Font textFont = e.TextFont;
            string text = e.Text;
            Rectangle textRectangle = e.TextRectangle;
            TextFormatFlags textFormat = e.TextFormat;

            if (!(e.Item is SAPSHeadingMenuItem))
            {
                textColor = item.Enabled ? textColor : SystemColors.GrayText;
            }

            // first draw the text
            if (e.TextDirection != ToolStripTextDirection.Horizontal && textRectangle.Width > 0 && textRectangle.Height > 0)
            {
                Size textSize = FlipSize(textRectangle.Size);

                using (Bitmap bitmap = new Bitmap(textSize.Width, textSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
                {

                    using (Graphics measuringGraphics = Graphics.FromImage(bitmap))
                    {
                        measuringGraphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                        TextRenderer.DrawText(measuringGraphics, text, textFont, new Rectangle(Point.Empty, textSize), textColor, textFormat);

                        bitmap.RotateFlip(e.TextDirection == ToolStripTextDirection.Vertical90 ? RotateFlipType.Rotate90FlipNone : RotateFlipType.Rotate270FlipNone);
                        g.DrawImage(bitmap, textRectangle);
                    }
                }
            }
            else
            {
                TextRenderer.DrawText(g, text, textFont, textRectangle, textColor, textFormat);
            }
        }

        /// <summary>
        /// Size is a value type, so swapping the parameter's fields changes only the local copy,
        /// which is returned.
        /// </summary>
        private static Size FlipSize(Size size)
        {
            int temp = size.Width;
            size.Width = size.Height;
            size.Height = temp;
            return size;
        }

        /// <summary>
        /// Moves the check image rectangle to start 4 pixels before the default rectangle's right
        /// edge and makes it 16 wide; a default 20 wide rectangle gives x 16. The background is
        /// painted first so that the tick image lies on top of it.
        /// </summary>
        protected override void OnRenderItemCheck(ToolStripItemImageRenderEventArgs e)
        {
            // decrease image offset
            // increase scaling factor for image
            
            int newOffset = e.ImageRectangle.Width - checkMarkOffset;
            int newScalingFactor = imageScalingHeight;
            
            Rectangle newImageRect = new Rectangle(newOffset, e.ImageRectangle.Y, newScalingFactor, e.ImageRectangle.Height);
             
            ToolStripItemImageRenderEventArgs newArgs = new ToolStripItemImageRenderEventArgs(e.Graphics, e.Item, e.Image, newImageRect);

            RenderCheckBackground(newArgs);

            // draw the check mark
            OnRenderItemCheckTickmark(newArgs);


        }

        /// <summary>
        /// Draws the check image at native pixel size from its top-left corner, cut to the
        /// rectangle. Disabled items use a greyed copy. Nothing is drawn for an empty rectangle or
        /// a null image.
        /// </summary>
        protected void OnRenderItemCheckTickmark(ToolStripItemImageRenderEventArgs e)
        {
            Rectangle imageRect = e.ImageRectangle;
            Image image = e.Image;
            if (imageRect != System.Drawing.Rectangle.Empty && image != null)
            {
                if (e.Item.Enabled == false)
                {
                    image = ToolStripRenderer.CreateDisabledImage(image);
                }
                e.Graphics.DrawImage(image, imageRect, new Rectangle(Point.Empty, imageRect.Size), GraphicsUnit.Pixel);
            }
        }

        private void RenderCheckBackground(ToolStripItemImageRenderEventArgs e)
        {
            // isolate background rect from check image 
            Rectangle checkBackgroundRectangle = new Rectangle(e.ImageRectangle.Left - 2, 1, e.ImageRectangle.Width + 4, e.Item.Height - 2);
            Graphics g = e.Graphics;

            Color subtleBorder = Color.FromArgb(200, 153, 204, 255);
            Color subtleBorder2 = Color.FromArgb(200, 228, 238, 248);
            Color strongBorder = Color.FromArgb(200, 153, 204, 255);
            Color strongBorder2 = Color.FromArgb(51, 153, 255);
            Color normalBorder = e.Item.Selected ? subtleBorder : subtleBorder2;
            // Pressed takes priority over selected. Because the pressed and selected colors have
            // equal values, both give the same fill, and only the unselected state differs.
            normalBorder = e.Item.Pressed ? strongBorder : normalBorder;

            using (Brush fill = new SolidBrush(normalBorder))
            {
                g.FillRectangle(fill, checkBackgroundRectangle);
            }

            using (Pen p = new Pen(strongBorder2))
            {
                g.DrawRectangle(p, checkBackgroundRectangle.X, checkBackgroundRectangle.Y, checkBackgroundRectangle.Width - 1, checkBackgroundRectangle.Height - 1);
            }
        }

        /// <summary>
        /// Left empty, so item images are never drawn; the category images in the margin are drawn
        /// in their place.
        /// </summary>
        protected override void OnRenderItemImage(ToolStripItemImageRenderEventArgs e)
        {
            // dont bother rendering the images.
        }
    }
}
