/*
 * A wizard page for exporting wells: a borehole tree with three setting tabs for well, log and
 * pick options. Each tree change rebuilds the log list, the surface-to-pick mapping and the
 * horizon and fault lists. It subscribes once to the Deleted event of each surface, horizon and
 * fault, so that deleted objects drop out of the pick tab; Dispose detaches those handlers. Export
 * collects the checked logs and current settings and passes the tree's boreholes and their
 * generated names to a BoreExporter. The sample interval and interface mapping are loaded from and
 * saved to the shared settings instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TT.Plugins.Export.Tree;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.Well;
using TT.Util;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using TT.Plugins.Export.Exporter;

namespace TT.Plugins.Export.Wizard
{
    public class WellWizPage : DomainWizPage
    {
        private TT.Plugins.Export.Controls.WellExportControl wellSettings;
        private TT.Plugins.Export.Controls.LogExportControl logSettings;
        private TT.Plugins.Export.Controls.PickExportControl pickSettings;
        /// <summary>
        /// Every domain object whose Deleted event this page has subscribed to. It prevents a
        /// second subscription on later tree changes and is walked in Dispose to unsubscribe.
        /// </summary>
        private List<Slb.Ocean.Data.Hosting.IDomainObject> deleteListeners;

        public WellWizPage() : base(typeof(WellTreeView))
        {
            InitializeComponent();
            this.SuspendLayout();
            this.deleteListeners = new List<Slb.Ocean.Data.Hosting.IDomainObject>();

            double sampleValue = TT.Util.Settings.Instance.WellWizPage_SampleInterval;
            short interfaceMapValue = TT.Util.Settings.Instance.WellWizPage_IntMap;
            this.treeView.DomNodeChanged += new DomTreeView.DomNodeChangedHandler(tree_DomNodeChanged);

            // The same saved interface mapping seeds both the well and pick controls so they start
            // in agreement. Interface_ComboChanged keeps them in step after that.
            wellSettings = new Controls.WellExportControl(sampleValue, interfaceMapValue);
            logSettings = new Controls.LogExportControl();
            pickSettings = new Controls.PickExportControl(interfaceMapValue);

            wellSettings.InterfaceComboChanged += new EventHandler(Interface_ComboChanged);
            AddSettingTab(wellSettings, null);
            AddSettingTab(logSettings, null);
            AddSettingTab(pickSettings, null);

            this.ResumeLayout();
            this.PerformLayout();
        }

        public override bool CheckExport()
        {
            return true;
        }

        public override void Export(Protocol.DataReader reader, Protocol.DataWriter writer,
                                    Util.ServerProgress progress, ExportData data)
        {
            double sample = wellSettings.SampleInterval;
            short interfaceType = wellSettings.InterfaceMap;
            List<string> logNames = new List<string>();

            // Only logs whose flag is true are exported. Keys are log version names as built by
            // GetLogNamesForWells, so one name can stand for logs in several wells.
            foreach (string log in logSettings.Logs.Keys)
            {
                if (logSettings.Logs[log])
                    logNames.Add(log);
            }

            List<Slb.Ocean.Petrel.DomainObject.Well.Borehole> Bores = treeView.GetObjectsForTagType<Slb.Ocean.Petrel.DomainObject.Well.Borehole>(null, true);
            // Export names come from data.NameGen and are keyed by domain object, for boreholes
            // and for their collections.
            Dictionary<object, string> WellNames = treeView.GetObjectNames(data.NameGen, typeof(Slb.Ocean.Petrel.DomainObject.Well.Borehole));
            Dictionary<object, string> WellCollectionNames = treeView.GetObjectNames(data.NameGen, typeof(Slb.Ocean.Petrel.DomainObject.Well.BoreholeCollection));
            BoreExporter exporter = new BoreExporter(
                data,
                Bores,
                WellNames,
                WellCollectionNames,
                logNames,
                sample,
                pickSettings.Map,
                interfaceType);
            exporter.Export(reader, writer, progress);
        }

        public override int GetExportCount()
        {
            // Uses the same tree query as Export, so the count matches the number of boreholes
            // that Export passes on.
            List<Slb.Ocean.Petrel.DomainObject.Well.Borehole> Bores = treeView.GetObjectsForTagType<Slb.Ocean.Petrel.DomainObject.Well.Borehole>(null, true);
            return Bores.Count;
        }

        #region TreeEvents
        /// <summary>
        /// Returns the first valid point found from a wellhead, in the order the tree lists the
        /// boreholes. It returns Point2.Null when no borehole has a wellhead or no wellhead gives a
        /// valid point.
        /// </summary>
        public override Slb.Ocean.Geometry.Point2 GetDataPoint()
        {
            Slb.Ocean.Geometry.Point2 result = Slb.Ocean.Geometry.Point2.Null;
            List<Slb.Ocean.Petrel.DomainObject.Well.Borehole> Bores = treeView.GetObjectsForTagType<Slb.Ocean.Petrel.DomainObject.Well.Borehole>(null, true);
            foreach (Slb.Ocean.Petrel.DomainObject.Well.Borehole bore in Bores)
            {
                if (bore.WellHead != null)
                {
                    result = GetValidDataPoint(bore.WellHead);
                    if (result != Slb.Ocean.Geometry.Point2.Null)
                    {
                        TT.Util.Diag.Msg(1, "Got valid point {0},{1} from Well {2}\n",
                            result.X, result.Y, bore.Name);
                        break;
                    }
                }
            }
            return result;
        }

        public override void SaveSettings()
        {
            // Only the well tab values are written to the shared settings here; log checks and
            // pick mappings are not persisted by this method.
            TT.Util.Settings.Instance.WellWizPage_SampleInterval = wellSettings.SampleInterval;
            TT.Util.Settings.Instance.WellWizPage_IntMap = wellSettings.InterfaceMap;
            base.SaveSettings();
        }

        /// <summary>
        /// Runs on every tree change and refreshes the logs, surfaces, horizons and faults, then
        /// the tab title.
        /// </summary>
        private void tree_DomNodeChanged(object sender, DomNodeChangedEvent e)
        {
            List<Slb.Ocean.Petrel.DomainObject.Well.Borehole> Bores = treeView.GetObjectsForTagType<Slb.Ocean.Petrel.DomainObject.Well.Borehole>(null, true);
            List<string> LogNames = GetLogNamesForWells(Bores);
            // The control's dictionary is edited in place and then assigned back, so the control
            // receives the updated set. Logs that remain keep their checked state.
            Dictionary<string, bool> logChecks = logSettings.Logs;
            UpdateLogs(LogNames, logChecks);
            logSettings.Logs = logChecks;

            List<Slb.Ocean.Petrel.DomainObject.Well.Surface> Surfaces = GetSurfacesForWells(Bores);
            Dictionary<Slb.Ocean.Petrel.DomainObject.Well.Surface, Util.PickMapping> pickMap = pickSettings.Map;
            Dictionary<Slb.Ocean.Petrel.DomainObject.Well.Surface, Util.PickMapping> newMapping =
                new Dictionary<Slb.Ocean.Petrel.DomainObject.Well.Surface, Util.PickMapping>();
            foreach (Slb.Ocean.Petrel.DomainObject.Well.Surface surf in Surfaces)
            {
                if (!deleteListeners.Contains(surf))
                {
                    ((Slb.Ocean.Petrel.Basics.IDeletable)surf).Deleted += new EventHandler(DomainObject_Deleted);
                    deleteListeners.Add(surf);
                }
                // The new map holds only surfaces marked in the current boreholes. Earlier choices
                // are kept, new surfaces default to Skip, and surfaces no longer present drop out
                // of the map.
                newMapping.Add(surf, pickMap.ContainsKey(surf) ? pickMap[surf] : Util.PickMapping.Skip);
            }
            pickSettings.Map = newMapping;

            List<HorizonInterpretation> Horizons = GetAllHorizonInterpretations();
            foreach (Slb.Ocean.Petrel.DomainObject.Seismic.HorizonInterpretation horizon in Horizons)
            {
                if (!deleteListeners.Contains(horizon))
                {
                    deleteListeners.Add(horizon);
                    ((Slb.Ocean.Petrel.Basics.IDeletable)horizon).Deleted += new EventHandler(DomainObject_Deleted);
                }
            }
            pickSettings.Horizons = Horizons;

            List<FaultInterpretation> Faults = GetAllFaultInterpretations();
            foreach (Slb.Ocean.Petrel.DomainObject.Seismic.FaultInterpretation fault in Faults)
            {
                if (!deleteListeners.Contains(fault))
                {
                    deleteListeners.Add(fault);
                    ((Slb.Ocean.Petrel.Basics.IDeletable)fault).Deleted += new EventHandler(DomainObject_Deleted);
                }
            }
            pickSettings.Faults = Faults;
             
            // The parent's title shows the borehole count, for example "Wells [3]" for three
            // boreholes, or plain "Wells" when there are none.
            if (this.Parent != null )
                this.Parent.Text = (Bores.Count > 0) ? "Wells [" + Bores.Count + "]" : "Wells";
        }
        #endregion

        /// <summary>
        /// Brings the checks in line with the current names. For example, checks {A:true, B:false}
        /// with names [A, C] become {A:true, C:false}: new names start unchecked and missing names
        /// are removed.
        /// </summary>
        private void UpdateLogs(List<string> logNames, Dictionary<string, bool> logChecks)
        {
            foreach (string logName in logNames)
            {
                if (!logChecks.ContainsKey(logName))
                    logChecks[logName] = false;
            }
            // Keys to remove are collected first, because removing entries from a Dictionary while
            // enumerating its Keys throws InvalidOperationException.
            List<string> toDelete = new List<string>();
            foreach (string key in logChecks.Keys)
                if (!logNames.Contains(key))
                    toDelete.Add(key);
            foreach (string key in toDelete)
                logChecks.Remove(key);
        }

        /// <summary>
        /// Sets the same title as tree_DomNodeChanged, so the count also appears when the page is
        /// placed into a parent after the tree has changed.
        /// </summary>
        private void WellWizPage_ParentChanged(object sender, EventArgs e)
        {
            List<Slb.Ocean.Petrel.DomainObject.Well.Borehole> Bores = treeView.GetObjectsForTagType<Slb.Ocean.Petrel.DomainObject.Well.Borehole>(null, true);

            if (this.Parent != null)  
                this.Parent.Text = (Bores.Count > 0) ? "Wells [" + Bores.Count + "]" : "Wells";
        }

        private void Interface_ComboChanged(object sender, EventArgs e)
        {
            // Copies the well tab's interface mapping into the pick tab whenever the combo
            // changes.
            if (pickSettings!= null)
            {
                pickSettings.InterfaceMap = wellSettings.InterfaceMap;
            }
        }

        /// <summary>
        /// Gathers interpretations from the root-level collections and from those under the seismic
        /// project, descending into nested collections in both.
        /// </summary>
        public static List<HorizonInterpretation> GetAllHorizonInterpretations()
        {
            List<Slb.Ocean.Petrel.DomainObject.Seismic.HorizonInterpretation> result =
                new List<Slb.Ocean.Petrel.DomainObject.Seismic.HorizonInterpretation>();
            SeismicRoot globalProperties = Slb.Ocean.Petrel.DomainObject.Seismic.SeismicRoot.Get(PetrelProject.PrimaryProject);
            foreach (Slb.Ocean.Petrel.DomainObject.Seismic.InterpretationCollection coll in globalProperties.InterpretationCollections)
                AddHorizonInterpretationsRec(coll, result);
            foreach (Slb.Ocean.Petrel.DomainObject.Seismic.InterpretationCollection coll in globalProperties.SeismicProject.InterpretationCollections)
                AddHorizonInterpretationsRec(coll, result);
            return result;
        }

        /// <summary>
        /// Depth-first: a collection's own horizon interpretations are added before those of its
        /// sub-collections.
        /// </summary>
        private static void AddHorizonInterpretationsRec(Slb.Ocean.Petrel.DomainObject.Seismic.InterpretationCollection coll,
            List<Slb.Ocean.Petrel.DomainObject.Seismic.HorizonInterpretation> interps)
        {
            foreach (Slb.Ocean.Petrel.DomainObject.Seismic.HorizonInterpretation interp in coll.HorizonInterpretations)
                interps.Add(interp);
            foreach (Slb.Ocean.Petrel.DomainObject.Seismic.InterpretationCollection collt in coll.InterpretationCollections)
                AddHorizonInterpretationsRec(collt, interps);
        }
        
        public static List<Slb.Ocean.Petrel.DomainObject.Seismic.FaultInterpretation> GetAllFaultInterpretations()
        {
            List<Slb.Ocean.Petrel.DomainObject.Seismic.FaultInterpretation> result = new List<Slb.Ocean.Petrel.DomainObject.Seismic.FaultInterpretation>();
            SeismicRoot globalProperties = Slb.Ocean.Petrel.DomainObject.Seismic.SeismicRoot.Get(PetrelProject.PrimaryProject);
            foreach (Slb.Ocean.Petrel.DomainObject.Seismic.InterpretationCollection coll in globalProperties.InterpretationCollections)
                AddFaultInterpretationsRec(coll, result);
            foreach (Slb.Ocean.Petrel.DomainObject.Seismic.InterpretationCollection coll in globalProperties.SeismicProject.InterpretationCollections)
                AddFaultInterpretationsRec(coll, result);
            return result;
        }

        /// <summary>
        /// Same depth-first walk as AddHorizonInterpretationsRec, applied to fault interpretations.
        /// </summary>
        private static void AddFaultInterpretationsRec(Slb.Ocean.Petrel.DomainObject.Seismic.InterpretationCollection coll,
            List<Slb.Ocean.Petrel.DomainObject.Seismic.FaultInterpretation> interps)
        {
            foreach (Slb.Ocean.Petrel.DomainObject.Seismic.FaultInterpretation interp in coll.FaultInterpretations)
                interps.Add(interp);
            foreach (Slb.Ocean.Petrel.DomainObject.Seismic.InterpretationCollection collt in coll.InterpretationCollections)
                AddFaultInterpretationsRec(collt, interps);
        }



        #region Helpers

        /// <summary>
        /// Checks each borehole's markers in every marker collection of the project and returns
        /// each distinct surface once, in the order first seen.
        /// </summary>
        private List<Slb.Ocean.Petrel.DomainObject.Well.Surface> GetSurfacesForWells(List<Slb.Ocean.Petrel.DomainObject.Well.Borehole> bores)
        {
            List<Slb.Ocean.Petrel.DomainObject.Well.Surface> result = new List<Slb.Ocean.Petrel.DomainObject.Well.Surface>();

            IEnumerable<MarkerCollection> collections = WellRoot.Get(PetrelProject.PrimaryProject).MarkerCollections;

            foreach (Slb.Ocean.Petrel.DomainObject.Well.Borehole bore in bores)
            {
                List<Marker> markers = new List<Marker>();

                foreach (MarkerCollection collection in collections)
                {
                    IEnumerable<Marker> borecollection = bore.GetMarkers(collection);
                    foreach (Marker marker in borecollection)
                    {
                        if (!result.Contains(marker.Surface))
                            result.Add(marker.Surface);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns distinct log version names in the order first seen; logs in different wells that
        /// share a version name merge into one entry.
        /// </summary>
        private List<string> GetLogNamesForWells(List<Slb.Ocean.Petrel.DomainObject.Well.Borehole> bores)
        {
            List<string> result = new List<string>();
            foreach (Slb.Ocean.Petrel.DomainObject.Well.Borehole bore in bores)
            {
                IEnumerable<WellLog> logs = bore.Logs.WellLogs;
                foreach (WellLog log in logs)
                {
                    if (!result.Contains(log.WellLogVersion.Name))
                        result.Add(log.WellLogVersion.Name);
                }
            }
            return result;
        }

        /// <summary>
        /// Dispatches on the exact sender type. Any sender that is not a horizon or fault
        /// interpretation is cast to Surface, since these three kinds are the only ones subscribed.
        /// In each branch the list or map is fetched, edited and assigned back so the pick control
        /// receives the change.
        /// </summary>
        private void DomainObject_Deleted(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(Slb.Ocean.Petrel.DomainObject.Seismic.HorizonInterpretation))
            {
                List<Slb.Ocean.Petrel.DomainObject.Seismic.HorizonInterpretation> interps = pickSettings.Horizons;
                if (interps.Contains((Slb.Ocean.Petrel.DomainObject.Seismic.HorizonInterpretation)sender))
                    interps.Remove((Slb.Ocean.Petrel.DomainObject.Seismic.HorizonInterpretation)sender);
                pickSettings.Horizons = interps;
            }
            else if (sender.GetType() == typeof(Slb.Ocean.Petrel.DomainObject.Seismic.FaultInterpretation))
            {
                List<Slb.Ocean.Petrel.DomainObject.Seismic.FaultInterpretation> interps = pickSettings.Faults;
                if (interps.Contains((Slb.Ocean.Petrel.DomainObject.Seismic.FaultInterpretation)sender))
                    interps.Remove((Slb.Ocean.Petrel.DomainObject.Seismic.FaultInterpretation)sender);
                pickSettings.Faults = interps;
            }
            else
            {
                Dictionary<Slb.Ocean.Petrel.DomainObject.Well.Surface, Util.PickMapping> pickMap = pickSettings.Map;
                if (pickMap.ContainsKey((Slb.Ocean.Petrel.DomainObject.Well.Surface)sender))
                    pickMap.Remove((Slb.Ocean.Petrel.DomainObject.Well.Surface)sender);
                pickSettings.Map = pickMap;
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The Deleted handlers are detached only when the application is not exiting.
            if (CoreSystem.State != OperationState.Exiting)
            {
                foreach (Slb.Ocean.Data.Hosting.IDomainObject dobj in deleteListeners)
                {
                    ((Slb.Ocean.Petrel.Basics.IDeletable)dobj).Deleted -= DomainObject_Deleted;
                }
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WellWizPage));
            this.SuspendLayout();
            // 
            // WellWizPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Name = "WellWizPage";
            this.ParentChanged += new System.EventHandler(this.WellWizPage_ParentChanged);
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components = null;

        #endregion

    }
}
