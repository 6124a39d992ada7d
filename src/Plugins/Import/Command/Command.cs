/*
 * Base for import commands, each of which decodes one request from a DataReader and may reply
 * through a DataWriter. The import mode is passed through the constructor, and the model-run and
 * well path commands read it to decide whether to create, update or skip an object that already
 * exists. Shared helpers include a runtime type test and a name shortener for fault and horizon
 * interpretations, which drops a prefix that matches their collection path. A reader consumes an
 * optional colour bar block so that the fields after it stay aligned in the stream.
 */
using System;
using Slb.Ocean.Data.Hosting;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using System.Reflection;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command {
    public abstract class Command {
        protected const string CAT_NONE = "";
        protected const string CAT_SEISMIC = "Seismic";
        protected const string CAT_INTERP = "Interpretation";
        protected const string CAT_SHAPE = "Shape";
        protected const string CAT_WELL = "Well";
        protected const string CAT_MODEL = "Model";
        protected const string CAT_FED = "FaultED";

        protected const short DATA_MASK_TIME = 1;
        protected const short DATA_MASK_DEPTH = 2;
        /// <summary>
        /// In the shown subclasses, UPDATE_ALL overwrites an existing object's fields; any other
        /// mode leaves an existing object untouched and only logs a skip.
        /// </summary>
        public const short IMPORT_MODE_UPDATE_ALL = 0;
        public const short IMPORT_MODE_UPDATE_DATA = 1;
        public const short IMPORT_MODE_SKIP = 2;

        public const short ERROR_MODE_CONTINUE = 0;
        public const short ERROR_MODE_ABORT = 1;

        protected short importMode;

        public abstract void Handle(DataReader reader, DataWriter writer, UCProgress progress);

        public Command(short importMode) {
            this.importMode = importMode;
        }

        /// <summary>
        /// Returns true when obj's runtime type can be assigned to any listed type, and false for
        /// an empty list; obj must be non-null because GetType is called on it.
        /// </summary>
        public static bool InstanceOf(object obj, params Type[] items) {
            foreach(Type t in items) {
                if(t.IsAssignableFrom(obj.GetType()))
                    return true;
            }
            return false;
        }

        public static string GetObjectName(IDomainObject obj, string origName) {
            string newName = origName;
            int splitPos = origName.LastIndexOf('_');
            // Example: "Faults_Group_F1" splits at the last '_' into parent "Faults_Group" and
            // short name "F1", and "F1" is returned if obj is exactly a FaultInterpretation or
            // HorizonInterpretation whose collection chain yields "Faults_Group". Names with no
            // '_', a leading '_' or a trailing '_' come back unchanged. Other types also come back
            // unchanged, because their empty parents string never equals the non-empty parent
            // part.
            if(splitPos > 0 && splitPos < origName.Length - 1) {
                string shortName = origName.Substring(splitPos + 1);
                string parentName = origName.Substring(0, splitPos);
                string parents = "";
                if(obj.GetType() == typeof(FaultInterpretation) ||
                   obj.GetType() == typeof(HorizonInterpretation))
                    parents = GetInterpretationParentsString(obj);
                if(parentName.Equals(parents))
                    newName = shortName;
            }
            return newName;
        }

        private static string GetInterpretationParentsString(IDomainObject interp) {
            string parents = "";
            PropertyInfo pi = interp.GetType().GetProperty("InterpretationCollection");
            InterpretationCollection group = (InterpretationCollection)pi.GetValue(interp, null);
            // Takes the collection from the InterpretationCollection property by reflection, then
            // walks up ParentCollection, prepending each name and putting a '_' before any name
            // that has a parent: "Group" under root "Faults" gives "Faults_Group".
            while(group != null) {
                parents = group.Name + parents;
                if(group.ParentCollection != null)
                    parents = "_" + parents;
                group = group.ParentCollection;
            }
            return parents;
        }

        protected void ReadColourBarData(DataReader reader) {
            Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Colourbar included\n");
            short t = reader.ReadShort();
            // A zero short means no colour bar follows. Otherwise every field below is read in
            // this fixed order and only logged, because leaving out any read would misalign the
            // fields that follow.
            if(t != 0) {
                string cbarName;
                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Cbar name\n");
                cbarName = reader.ReadString();
                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", cbarName);

                int scaleMode;
                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Scale mode\n");
                scaleMode = reader.ReadInt();
                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", scaleMode);

                short domain;
                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: Domain\n");
                domain = reader.ReadShort();
                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", domain);

                float c1;
                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: C1 value\n");
                c1 = reader.ReadFloat();
                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", c1);

                float c2;
                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: C2 value\n");
                c2 = reader.ReadFloat();
                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", c2);

                int numLabels;
                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: num labels\n");
                numLabels = reader.ReadInt();
                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0}\n", numLabels);

                byte[] pixels;
                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: pixel data");
                pixels = reader.ReadByteArray();
                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0} bytes\n", pixels.Length);

                byte[] markers;
                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: marker flags");
                markers = reader.ReadByteArray();
                Diag.Msg(Diag.MSG_CE_DEBUG, "REC: got {0} bytes\n", markers.Length);
            }
        }
    }
}
