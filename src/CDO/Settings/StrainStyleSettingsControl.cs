/*
 * Edits the display style of one vector field for whichever Petrel window is active, and disables
 * itself when that window is not a 3D window. The constructor subscribes to ActiveWindowChanged,
 * which the Dispose override unsubscribes, so the controls reload from GetStyle each time the
 * active window changes. ApplyCallback writes the controls back as a new style for the active
 * window and, when the type toggle is on, copies that style to every vector field in the scenario
 * that shares refIdx.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.UI;

using TT.Plugins.Properties;


namespace TT.CDO.Settings {
    
    public partial class StrainStyleSettingsControl : UserControl {

        EdVectorFieldDomainObject edvf;
        /// <summary>
        /// Off at start; only typeButt_Click flips it, and only OnApply reads it.
        /// </summary>
        bool applyType = false;


        public StrainStyleSettingsControl(EdVectorFieldDomainObject edvf) {

            this.edvf = edvf;

            // The controls must exist before LoadSettings fills them.
            this.InitializeComponent();
            PetrelProject.ToggleWindows.ActiveWindowChanged += ToggleWindows_ActiveWindowChanged;

            this.LoadSettings();
        }

        void LoadSettings() {

            Window3D win = PetrelProject.ToggleWindows.Active as Window3D;
            if (win != null) {
            
                this.Enabled = true;

                Util.EdvfAttrStyle s = this.edvf.GetStyle(win);
                this.UpdateUIFromSettings(s);
            }
            else
                this.Enabled = false;
        }
        void UpdateUIFromSettings(Util.EdvfAttrStyle style) {

            // The symbol combo holds only Ellipsoid (0) and Cuboid (1); a stored Symbol of 7 is
            // shown as Cuboid, and any other value is used directly as the index.
            int symb = style.Symbol == 7 ? 1 : style.Symbol;
            this.symbolCombo.SelectedIndex = symb;
            this.exagText.Value = style.ScaleValue;
            this.scalingText.Value = style.RadScaleValue;
            this.colorCombo.SelectedIndex = style.ColorMode;
        }
        bool OnApply() {

            Window3D win = PetrelProject.ToggleWindows.Active as Window3D;
            if (win != null) {

                string id = win.Droid.ToString();

                Util.EdvfAttrStyle s = new Util.EdvfAttrStyle();
                // The symbol is saved as the combo index, so Cuboid is stored as 1 rather than 7.
                s.Symbol = this.symbolCombo.SelectedIndex;
                s.ScaleValue = (float)this.exagText.Value;
                s.RadScaleValue = (float)this.scalingText.Value;
                s.ColorMode = this.colorCombo.SelectedIndex;

                this.edvf.SetStyle(s, win);
                this.edvf.OnChanged();
                
                //if requested via file type button then update all edvfdo with same refIdx
                List<Slb.Ocean.Core.IIdentifiable> vecls = new List<Slb.Ocean.Core.IIdentifiable>();
                if (this.applyType) {

                    EdScenarioDomainObject scend = this.edvf.GetEdRun().GetEdScenario();
                    // The filter also matches edvf itself, so with the toggle on it receives the
                    // style a second time.
                    scend.GetEdObjects(vecls, check => {
                        
                        EdVectorFieldDomainObject vecln = check as EdVectorFieldDomainObject;
                        return vecln != null && vecln.refIdx == edvf.refIdx;
                    });                 
                }
                // When the toggle is off the list stays empty and this loop does nothing.
                foreach (var vecl in vecls) {

                    EdVectorFieldDomainObject vecln = vecl as EdVectorFieldDomainObject;
                    // Each object gets its own clone, so no two vector fields share one style
                    // instance.
                    vecln.SetStyle(s.Clone() as Util.EdvfAttrStyle, win);
                    vecln.OnChanged();                    
                }
            }

            bool ok = true;
            return ok;
        }

        void ToggleWindows_ActiveWindowChanged(object sender, ActiveWindowChangedEventArgs e) {

            this.LoadSettings();
        }
        
        public void ApplyCallback(object sender, CancelEventArgs e) {

             // The negated result of OnApply goes into Cancel, so the current true result never
             // sets Cancel.
             e.Cancel = !this.OnApply();
        }

        private void resetButt_Click(object sender, EventArgs e) {

            // The style requested with no window only refreshes the controls; nothing is stored
            // until Apply.
            this.UpdateUIFromSettings(this.edvf.GetStyle(null));
        }
        private void typeButt_Click(object sender, EventArgs e) {

            // Toggling changes only what the next Apply does, and the button image shows the
            // current state.
            this.applyType = this.applyType ? false : true;
            if (this.applyType)
                this.typeButt.Image = Resources.winapplytypeon;
            else
                this.typeButt.Image = Resources.winapplytypeoff;

        }        

    }
}
