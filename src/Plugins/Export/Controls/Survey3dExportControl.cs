using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Util;

namespace TT.Plugins.Export.Controls
{
    /// <summary>
    /// The inline and crossline range each checked 3D survey is sent with: the whole survey, or
    /// the least range that holds its volumes and 3D horizons ("Get range"), or as typed.
    /// </summary>
    public class Survey3dExportControl : UserControl
    {
        private const int RANGE_SURVEY = 1;
        private const int RANGE_DATA = 2;

        private ComboBox surveyCombo;
        private ComboBox rangeCombo;
        private NumericUpDown rowFirst, rowLast, colFirst, colLast;
        private Dictionary<SeismicCollection, int[]> ranges = new Dictionary<SeismicCollection, int[]>();
        private SeismicCollection shown;

        public Survey3dExportControl()
        {
            this.Text = "3D survey";
            this.Size = new Size(327, 140);
            Controls.Add(new Label { Text = "3D survey:", Location = new Point(3, 6), Size = new Size(95, 20) });
            surveyCombo = new ComboBox { Name = "surveyCombo", DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList, Location = new Point(100, 3), Size = new Size(224, 20), Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };
            surveyCombo.SelectedIndexChanged += new EventHandler(surveyCombo_SelectedIndexChanged);
            rowFirst = AddRange(this, "Inlines:", 29, out rowLast);
            colFirst = AddRange(this, "Crosslines:", 55, out colLast);
            Controls.Add(new Label { Text = "Get range:", Location = new Point(3, 84), Size = new Size(95, 20) });
            rangeCombo = new ComboBox { Name = "rangeCombo", DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList, Location = new Point(100, 81), Size = new Size(224, 20) };
            rangeCombo.Items.AddRange(new object[] { "", "Whole survey", "From volumes and 3D horizons" });
            rangeCombo.SelectedIndexChanged += new EventHandler(rangeCombo_SelectedIndexChanged);
            Controls.Add(surveyCombo);
            Controls.Add(rangeCombo);
        }

        /// <summary>A labelled pair of boxes for the first and last of a range, in the parent.</summary>
        internal static NumericUpDown AddRange(Control parent, string label, int y, out NumericUpDown last)
        {
            parent.Controls.Add(new Label { Text = label, Location = new Point(3, y + 3), Size = new Size(95, 20) });
            NumericUpDown first = new NumericUpDown { Name = label.TrimEnd(':').ToLower() + "First", Location = new Point(100, y), Size = new Size(70, 20), Minimum = int.MinValue, Maximum = int.MaxValue };
            last = new NumericUpDown { Name = label.TrimEnd(':').ToLower() + "Last", Location = new Point(176, y), Size = new Size(70, 20), Minimum = int.MinValue, Maximum = int.MaxValue };
            parent.Controls.Add(first);
            parent.Controls.Add(last);
            return first;
        }

        /// <summary>
        /// Lists the surveys; a survey already listed keeps its range, a new one starts whole.
        /// </summary>
        public void SetSurveys(List<SeismicCollection> surveys)
        {
            SaveRange();
            Dictionary<SeismicCollection, int[]> kept = new Dictionary<SeismicCollection, int[]>();
            foreach (SeismicCollection survey in surveys)
                kept[survey] = ranges.ContainsKey(survey) ? ranges[survey] : Range(new TTSeismicCube(survey, null));
            ranges = kept;
            shown = null;
            surveyCombo.Items.Clear();
            foreach (SeismicCollection survey in surveys)
                surveyCombo.Items.Add(survey.Name);
            if (surveys.Count > 0)
                surveyCombo.SelectedIndex = 0;
        }

        /// <summary>Each survey with the part of it that is sent.</summary>
        public Dictionary<SeismicCollection, TTSeismicCube> GetSurveys()
        {
            SaveRange();
            Dictionary<SeismicCollection, TTSeismicCube> surveys = new Dictionary<SeismicCollection, TTSeismicCube>();
            foreach (SeismicCollection survey in ranges.Keys)
            {
                int[] r = ranges[survey];
                surveys[survey] = new TTSeismicCube(survey, r[0], r[1], r[2], r[3]);
            }
            return surveys;
        }

        private static int[] Range(TTSeismicCube cube)
        {
            return new int[] { cube.FirstRowId, cube.LastRowId, cube.FirstColId, cube.LastColId };
        }

        /// <summary>The least range that holds the survey's volumes and the samples of its 3D horizons.</summary>
        private static int[] DataRange(SeismicCollection survey)
        {
            TTSeismicCube whole = new TTSeismicCube(survey, null);
            int[] r = { int.MaxValue, int.MinValue, int.MaxValue, int.MinValue };
            foreach (SeismicCube cube in DomUtils.GetSeismicCubesForSeismicCollection(survey))
                Extend(r, Range(new TTSeismicCube(cube)));
            foreach (HorizonInterpretation3D horizon in DomUtils.GetHorizonInterpretation3DForSeismicCollection(survey))
                foreach (HorizonInterpretation3DSample sample in horizon.Samples)
                {
                    int row = whole.FirstRowId + sample.I * whole.RowIdStep, col = whole.FirstColId + sample.J * whole.ColIdStep;
                    Extend(r, new int[] { row, row, col, col });
                }
            return r[0] <= r[1] ? r : Range(whole);
        }

        private static void Extend(int[] r, int[] by)
        {
            r[0] = Math.Min(r[0], by[0]);
            r[1] = Math.Max(r[1], by[1]);
            r[2] = Math.Min(r[2], by[2]);
            r[3] = Math.Max(r[3], by[3]);
        }

        private void SaveRange()
        {
            if (shown != null && ranges.ContainsKey(shown))
                ranges[shown] = new int[] { (int)rowFirst.Value, (int)rowLast.Value, (int)colFirst.Value, (int)colLast.Value };
        }

        private void ShowRange(int[] r)
        {
            rowFirst.Value = r[0];
            rowLast.Value = r[1];
            colFirst.Value = r[2];
            colLast.Value = r[3];
        }

        private void surveyCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            SaveRange();
            shown = new List<SeismicCollection>(ranges.Keys)[surveyCombo.SelectedIndex];
            ShowRange(ranges[shown]);
        }

        private void rangeCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (shown == null || rangeCombo.SelectedIndex <= 0)
                return;
            ShowRange(rangeCombo.SelectedIndex == RANGE_SURVEY ? Range(new TTSeismicCube(shown, null)) : DataRange(shown));
            rangeCombo.SelectedIndex = 0;
        }
    }
}
