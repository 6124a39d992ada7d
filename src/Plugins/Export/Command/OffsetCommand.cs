/*
 * Sends an OFFSET request for one point over the export protocol and keeps the peer's numeric
 * reply. The constructor stores the two flags and the point. Invoke writes a sentinel, the
 * keyword, both flags and the unit-converted coordinates, then flushes. It then reads a return
 * code and an acknowledgement string, which checkAndThrow inspects. OffsetReturn only holds a
 * received code after Invoke has run with a reader.
 */
using System;
using System.Text;

using OIV.Inventor;

using Slb.Ocean.Units;
using Slb.Ocean.Geometry;

using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Seismic;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command {
    public class OffsetCommand : ExportCommand {
		public const short OFFSET_CMD_CHECK = 0;
		public const short OFFSET_CMD_UPDATE = 1;

		public const short OFFSET_GUI_HIDE = 0;
        public const short OFFSET_GUI_SHOW = 1;

		/// <summary>
		/// These are the possible return codes. The field defaults to 0, so OffsetReturn reads
		/// OFFSET_RET_OK whenever no reply was read.
		/// </summary>
		public const int OFFSET_RET_OK = 0;
        public const int OFFSET_RET_WRONG_CANFIX = 1;
        public const int OFFSET_RET_WRONG_CANNOTFIX = 2;
        public const int OFFSET_RET_ERROR = -1;

		private short updateFlag;
		private short guiFlag;
        private Point2 xy;
		private int offsetReturn;
		
		public OffsetCommand(short updateFlag, short guiFlag, Point2 xy) {
			this.updateFlag = updateFlag;
			this.guiFlag = guiFlag;
            this.xy = xy;
		}

		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress) {
            // Each axis gets its own converter from the domain's X or Y unit measurement. A null
            // converter means the raw coordinate is sent unchanged.
            IUnitConverter converterX = TTUnits.GetConverter(Domain.X.UnitMeasurement, 0);
            IUnitConverter converterY = TTUnits.GetConverter(Domain.Y.UnitMeasurement, 0);

			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();
			Diag.Msg(1, "SEND: OFFSET request\n");
			writer.Write("OFFSET");
			Diag.Msg(1, "SEND: Update flag {0}\n", updateFlag);
			((BasicDataWriter)writer).Write(updateFlag);
			Diag.Msg(1, "SEND: GUI flag {0}\n", guiFlag);
			((BasicDataWriter)writer).Write(guiFlag);
            double localX = (converterX != null ? converterX.Convert(xy.X) : xy.X);
            Diag.Msg(1, "SEND: X coord {0}\n", localX);
            ((BasicDataWriter)writer).Write(localX);
            double localY = (converterY != null ? converterY.Convert(xy.Y) : xy.Y);
            Diag.Msg(1, "SEND: Y coord {0}\n", localY);
            ((BasicDataWriter)writer).Write(localY);
			writer.Flush();			

			if (reader != null) {
				Diag.Msg(1, "REC: return code\n");
				// The int code is read before the ack string, keeping the reads in step with the
				// reply. Swapping them would misalign the stream.
				offsetReturn = reader.ReadInt();
				Diag.Msg(1, "REC: got {0}\n", offsetReturn);
				Diag.Msg(1, "REC: ack\n");					
				string ack = reader.ReadString();					
				Diag.Msg(1, "REC: got ack {0}\n", ack);					
				checkAndThrow(ack);
			}
		}

		public int OffsetReturn {
			get { return offsetReturn; }
		}
	}
}
