using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace TT.Plugins.Export.Controls
{
    /// <summary>
    /// The shapes' options: what surfaces and triangle meshes, point sets and polyline sets become
    /// in T7, whether T7 clears a fault's segments first, and the properties sent as time and as
    /// depth (none: the geometry, converted).
    /// </summary>
    public class ShapeExportControl : UserControl
    {
        public const short SURF_SHAPE = 0, SURF_HORIZON = 1, SURF_FAULT = 2;
        public const short POINTS_SHAPE = 0, POINTS_HORIZON = 1, POINTS_FAULT = 2;
        public const short LINES_SHAPE = 0, LINES_FAULT = 1, LINES_BOUNDARY = 2;

        private ComboBox surfCombo, pointsCombo, linesCombo, timeCombo, depthCombo;
        private CheckBox clearCheck;
        private int row = 0;

        public ShapeExportControl(short surfType, short pointsType, short linesType, bool clearExisting)
        {
            this.Text = "Shapes";
            this.Size = new Size(327, 180);
            surfCombo = AddCombo("surfCombo", "Surfaces as:", "Triangulated shapes", "Horizons", "Faults");
            surfCombo.SelectedIndex = surfType;
            pointsCombo = AddCombo("pointsCombo", "Point sets as:", "Point shapes", "Horizons", "Faults");
            pointsCombo.SelectedIndex = pointsType;
            linesCombo = AddCombo("linesCombo", "Polylines as:", "Line shapes", "Fault segments", "Fault boundaries");
            linesCombo.SelectedIndex = linesType;
            timeCombo = AddCombo("timeCombo", "Time from:", InterpExportControl.NONE);
            depthCombo = AddCombo("depthCombo", "Depth from:", InterpExportControl.NONE);
            clearCheck = new CheckBox { Name = "clearCheck", Text = "Clear existing segments", Checked = clearExisting, Location = new Point(3, 6 + 28 * row), Size = new Size(200, 20) };
            Controls.Add(clearCheck);
        }

        private ComboBox AddCombo(string name, string label, params string[] items)
        {
            Controls.Add(new Label { Text = label, Location = new Point(3, 9 + 28 * row), Size = new Size(90, 20) });
            ComboBox combo = new ComboBox { Name = name, DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(95, 6 + 28 * row), Size = new Size(190, 20) };
            combo.Items.AddRange(items);
            combo.SelectedIndex = 0;
            Controls.Add(combo);
            row++;
            return combo;
        }

        public short SurfType { get { return (short)surfCombo.SelectedIndex; } }

        public short PointsType { get { return (short)pointsCombo.SelectedIndex; } }

        public short LinesType { get { return (short)linesCombo.SelectedIndex; } }

        public bool ClearExisting { get { return clearCheck.Checked; } }

        /// <summary>The chosen time property, or null for the geometry.</summary>
        public string SelectedTimeAttribute { get { return InterpExportControl.Selected(timeCombo); } }

        public string SelectedDepthAttribute { get { return InterpExportControl.Selected(depthCombo); } }

        public List<string> TimeAttributes { set { InterpExportControl.Fill(timeCombo, value); } }

        public List<string> DepthAttributes { set { InterpExportControl.Fill(depthCombo, value); } }
    }
}
