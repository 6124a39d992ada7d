using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Plugins.Export.Util;
using TT.Util;

namespace TT.Plugins.Export.Controls
{
    /// <summary>
    /// One cube's export: the inline, crossline and Z range sent and how its traces are sent; or,
    /// when linked, the ZGY file T7 reads instead.
    /// </summary>
    public class CubeExportControl : UserControl
    {
        private SeismicCube cube;
        private NumericUpDown rowFirst, rowLast, colFirst, colLast;
        private TextBox zFirstText, zLastText, zgyText;
        private VolExportControl volControl;

        public CubeExportControl()
        {
            this.Size = new Size(327, 212);
            rowFirst = Survey3dExportControl.AddRange(this, "Inlines:", 3, out rowLast);
            colFirst = Survey3dExportControl.AddRange(this, "Crosslines:", 29, out colLast);
            Controls.Add(new Label { Text = "Z:", Location = new Point(3, 58), Size = new Size(95, 20) });
            zFirstText = new TextBox { Name = "zFirstText", Location = new Point(100, 55), Size = new Size(70, 20) };
            zLastText = new TextBox { Name = "zLastText", Location = new Point(176, 55), Size = new Size(70, 20) };
            Controls.Add(new Label { Text = "ZGY file:", Location = new Point(3, 84), Size = new Size(95, 20) });
            zgyText = new TextBox { Name = "zgyText", Location = new Point(100, 81), Size = new Size(224, 20), Enabled = false };
            volControl = new VolExportControl { Name = "volControl", Location = new Point(0, 107) };
            Controls.AddRange(new Control[] { zFirstText, zLastText, zgyText, volControl });
        }

        public SeismicCube Cube { get { return cube; } }

        public void SetCube(SeismicCube cube, CubeSettings settings)
        {
            this.cube = cube;
            rowFirst.Value = settings.Cube.FirstRowId;
            rowLast.Value = settings.Cube.LastRowId;
            colFirst.Value = settings.Cube.FirstColId;
            colLast.Value = settings.Cube.LastColId;
            zFirstText.Text = settings.Cube.FirstZ.ToString(CultureInfo.CurrentCulture);
            zLastText.Text = settings.Cube.LastZ.ToString(CultureInfo.CurrentCulture);
            zgyText.Text = settings.VolSettings.ZgyFile;
            volControl.Update(null, settings.VolSettings, true);
        }

        /// <summary>The shown cube's sub-cube and settings, made anew.</summary>
        public CubeSettings Settings
        {
            get
            {
                TTSeismicCube subCube = new TTSeismicCube(cube, (int)rowFirst.Value, (int)rowLast.Value, (int)colFirst.Value, (int)colLast.Value,
                    Double.Parse(zFirstText.Text, CultureInfo.CurrentCulture), Double.Parse(zLastText.Text, CultureInfo.CurrentCulture));
                VolSettings vol = volControl.Settings;
                vol.ZgyFile = zgyText.Text;
                return new CubeSettings(subCube, vol);
            }
        }

        /// <summary>A linked cube is read whole from its ZGY file, so only the file is chosen.</summary>
        public bool Link
        {
            set
            {
                foreach (Control c in Controls)
                    c.Enabled = !value;
                zgyText.Enabled = value;
            }
        }
    }
}
