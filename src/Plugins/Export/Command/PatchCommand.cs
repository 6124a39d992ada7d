/*
 * Sends a PATCH request that names a fault patch set by a Guid from DroidMapper and a caller-given
 * name. It then reads and checks an acknowledgement when a reader is supplied.
 */
using System;

using OIV.Inventor;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command {
    public class PatchCommand : ExportCommand {
        private FaultPatchSet patchSet;
        private string name;
        public PatchCommand(FaultPatchSet patchSet, string name) {
            this.patchSet = patchSet;
            this.name = name;
        }

		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress) {
			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();			
			Diag.Msg(1, "SEND: PATCH request\n");
			writer.Write("PATCH");
			// The Guid is looked up from the shared DroidMapper instance at send time rather than
			// stored on the command.
			string localGuid = DroidMapper.Instance.GetGuid(patchSet, true);
			Diag.Msg(1, "SEND: Guid {0}\n", localGuid);
			writer.Write(localGuid);
			Diag.Msg(1, "SEND: Name {0}\n", name);
			writer.Write(name);
			// As in OffsetCommand, the writer is flushed before reading the acknowledgement.
			writer.Flush();
			// With a null reader the command only writes, so no acknowledgement is read and
			// checkAndThrow is not called.
			if (reader != null) {
				Diag.Msg(1, "REC: ack\n");
				string ack = reader.ReadString();				
				Diag.Msg(1, "REC: got {0}\n", ack);					
				checkAndThrow(ack);
			}
		}
    }

}
