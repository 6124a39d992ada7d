/*
 * Holds the export wizard's options in a shared static instance and keeps them as XML in a named
 * stream of the current project. Load reads that stream into a fresh object and installs it as
 * Instance. Save writes whichever object it is called on. Read and write failures are only logged
 * to the output window and are never thrown to the caller.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;

namespace TT.Util
{
    /// <summary>
    /// The export wizard's choices for the current project, kept in the project's stream as
    /// DroidMapper keeps its mappings. Load replaces the instance, so a missing or unreadable
    /// stream gives the defaults.
    /// </summary>
    public class Settings
    {
        private const string FILENAME = "Teltanix.Link.Settings";
        private static Settings instance;

        public static Settings Instance
        {
            // Created lazily with the defaults below until Load replaces it. Code that holds a
            // reference across a Load keeps the old object.
            get { if (instance == null) instance = new Settings(); return instance; }
        }

        /// <summary>
        /// XmlSerializer writes these public read/write properties. On reading, the object is built
        /// with the parameterless constructor first, so an element missing from the stream keeps
        /// its initializer's value.
        /// </summary>
        public string GeneralWizPage_File { get; set; } = "";
        public short GeneralWizPage_InterpFormat { get; set; }
        public int GeneralWizPage_Dest { get; set; }
        public short GeneralWizPage_ExportMode { get; set; }
        public short GeneralWizPage_MatchMode { get; set; }
        public short GeneralWizPage_ErrorMode { get; set; }
        public short GeneralWizPage_NameGen { get; set; }
        public bool GeneralWizPage_LogToFile { get; set; }
        public string GeneralWizPage_LogFile { get; set; } = "";
        public int GeneralWizPage_ExportVersion { get; set; } = Int32.MaxValue;
        /// <summary>Where ServerDestControl looks for T7 servers: addresses separated by commas.</summary>
        public string ServerDestControl_Addresses { get; set; } = "127.0.0.1";
        public bool SeisWizPage_Export3DSeis { get; set; }
        public bool SeisWizPage_Export3DSeisLink { get; set; }
        public bool SeisWizPage_Export2DSeis { get; set; }
        public short InterpWizPage_AssignAbfg { get; set; }
        public bool InterpWizPage_ClearExisting { get; set; }
        public short ShapeWizPage_SurfType { get; set; }
        public short ShapeWizPage_PointsType { get; set; }
        public short ShapeWizPage_LinesType { get; set; }
        public bool ShapeWizPage_ClearExisting { get; set; }
        public double WellWizPage_SampleInterval { get; set; } = 0.5;
        public short WellWizPage_IntMap { get; set; }
        public bool ModelWizPage_UseAlias { get; set; }
        public bool ModelWizPage_NativeIndexing { get; set; }
        public short ModelWizPage_FaultHandling { get; set; }

        public void Load()
        {
            // Starting from defaults means a null stream or any failure still leaves a complete
            // object to install.
            Settings loaded = new Settings();
            try
            {
                Stream str = PetrelProject.GetProjectInfo(DataManager.DataSourceManager).OpenStream(FILENAME, FileAccess.Read);
                if (str != null)
                {
                    using (str)
                        loaded = (Settings)new XmlSerializer(typeof(Settings)).Deserialize(str);
                }
            }
            catch (Exception e)
            {
                PetrelLogger.InfoOutputWindow("T7 Plugin failed to read settings file");
                PetrelLogger.InfoOutputWindow(e.Message);
            }
            // Replaces the shared instance no matter which object Load was called on, including
            // the instance being replaced.
            instance = loaded;
        }

        public void Save()
        {
            try
            {
                Stream str = PetrelProject.GetProjectInfo(DataManager.DataSourceManager).OpenStream(FILENAME, FileAccess.Write);
                if (str != null)
                {
                    // Serialises this object, which need not be Instance, and disposes the stream
                    // afterwards.
                    using (str)
                        new XmlSerializer(typeof(Settings)).Serialize(str, this);
                }
            }
            catch (Exception e)
            {
                PetrelLogger.InfoOutputWindow("T7 Plugin failed to write settings file");
                PetrelLogger.InfoOutputWindow(e.Message);
            }
        }
    }
}
