/*
 * Shows a checkbox list of horizon attribute names for the user to choose for export. Names fills
 * or reads the whole list as name-to-checked pairs, and CheckedNames returns only the ticked
 * names. Each check change, button click or new Names value rewrites the parent's Text with a
 * checked/total count. Once parented, the control follows the parent's size and stretches only the
 * list's height.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TT.Plugins.Export.Controls
{
    public partial class HattExportControl : UserControl {
        /// <summary>
        /// Vertical space outside the list (229 - 181 = 48 from the designer sizes), kept fixed
        /// when the parent resizes.
        /// </summary>
        int listSizeOff;
        string name;

        public HattExportControl() {
            InitializeComponent();
            listSizeOff = Size.Height - listView.Height;
            logHeader.Width = listView.Size.Width - 35;
        }

        public HattExportControl( string name )
            : this() {
            this.name = name;
        }

        public Dictionary<String, bool> Names {
            get {
                // Item texts must be unique here, since Dictionary.Add throws on a duplicate key.
                Dictionary<String, bool> tmp = new Dictionary<string, bool>();
                foreach( ListViewItem item in listView.Items )
                    tmp.Add( item.Text, item.Checked );
                return tmp;
            }
            set {
                listView.Items.Clear();
                Graphics gfx = listView.CreateGraphics();
                int colWidth = listView.Columns[0].Width;
                foreach( string str in value.Keys ) {
                    ListViewItem lvi = new ListViewItem();
                    lvi.Text = str;
                    // A tooltip is added only when the name is measured wider than the column and
                    // so may be cut off.
                    if( gfx.MeasureString( str, listView.Font ).Width > colWidth )
                        lvi.ToolTipText = str;
                    lvi.Checked = value[str];
                    listView.Items.Add( lvi );
                }
                UpdateTabText();
                gfx.Dispose();
            }
        }

        public List<string> CheckedNames {
            get {
                List<string> tmp = new List<string>();
                foreach( ListViewItem item in listView.Items )
                    if( item.Checked ) tmp.Add( item.Text );
                return tmp;
            }
        }

        private void select_ButtonClick( object sender, EventArgs e ) {
            foreach( ListViewItem item in listView.Items )
                item.Checked = sender == selAllButt;
            UpdateTabText();
        }

        private void listView_ItemChecked( object sender, ItemCheckedEventArgs e ) {
            UpdateTabText();
        }

        private int getCheckedItemCount() {
            int count = 0;
            foreach( ListViewItem item in listView.Items )
                if( item.Checked ) count++;
            return count;
        }

        private void UpdateTabText() {
            if( Parent != null ) {
                // For example, 2 of 5 items checked gives "Horizon attribute [2/5]".
                Parent.Text = "Horizon attribute [" + getCheckedItemCount() + "/" + listView.Items.Count + "]";
            }
        }

        private void NameExportControl_ParentChanged( object sender, EventArgs e ) {
            UpdateTabText();
            if( Parent != null )
                Parent.SizeChanged += new EventHandler( Parent_SizeChanged );
        }

        void Parent_SizeChanged( object sender, EventArgs e ) {
            Size = new Size( Parent.Size.Width, Parent.Size.Height );
            // With a parent height of 400, the list becomes 400 - 48 = 352 tall, and its width is
            // unchanged.
            listView.Size = new Size( listView.Size.Width, Parent.Size.Height - listSizeOff );
        }
    }
}
