// A plain stand-in for the host's API (Slb.Ocean.Petrel.UI.Controls): the host's themed controls,
// here the Windows Forms controls they stand on.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;

namespace Slb.Ocean.Petrel.UI.Controls
{
    public class BasicButton : Button
    {
    }

    public enum ComboBoxStyle { DropDown, DropDownList }

    /// <summary>An item of a combo box: a text and an image, and the value it stands for.</summary>
    public class ComboBoxItem
    {
        public ComboBoxItem() { }
        public ComboBoxItem(string text) { Text = text; }
        public ComboBoxItem(object value) { Value = value; }
        public string Text { get; set; }
        public object Value { get; set; }
        public System.Drawing.Image Image { get; set; }
        public override string ToString() { return Text ?? ""; }
    }

    public class ComboBox : System.Windows.Forms.ComboBox
    {
        public new ComboBoxStyle DropDownStyle
        {
            get { return base.DropDownStyle == System.Windows.Forms.ComboBoxStyle.DropDownList ? ComboBoxStyle.DropDownList : ComboBoxStyle.DropDown; }
            set { base.DropDownStyle = value == ComboBoxStyle.DropDownList ? System.Windows.Forms.ComboBoxStyle.DropDownList : System.Windows.Forms.ComboBoxStyle.DropDown; }
        }
    }

    /// <summary>A text box that holds a number.</summary>
    public class UnitTextBox : TextBox
    {
        public double Value
        {
            get { double v; return double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out v) ? v : double.NaN; }
            set { Text = value.ToString(CultureInfo.CurrentCulture); }
        }
    }

    public abstract class ToolTipItemBase
    {
        public string Text { get; set; }
    }

    public class ToolTipItem : ToolTipItemBase
    {
        public ToolTipItem() { }
        public ToolTipItem(string text) { Text = text; }
    }

    public class ToolTipInfo
    {
        public ToolTipInfo() { Items = new System.Collections.Generic.List<ToolTipItemBase>(); }
        public ToolTipInfo(ToolTipItemBase[] items) : this() { Items.AddRange(items); }
        public System.Collections.Generic.List<ToolTipItemBase> Items { get; private set; }
    }

    public class ToolTipManager : Component, ISupportInitialize
    {
        public void BeginInit() { }
        public void EndInit() { }
        private readonly ToolTip tip = new ToolTip();
        public ToolTipManager(IContainer container) { container.Add(this); }

        public void SetToolTip(Control control, ToolTipInfo info)
        {
            tip.SetToolTip(control, string.Join("\n", info.Items.ConvertAll(i => i.Text).ToArray()));
        }
    }
}
