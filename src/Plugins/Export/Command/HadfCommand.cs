/*
 * Sends a named template definition to a T7 server as a HADF request. The template is first mapped
 * to a T7 type and unit domain. Then an empty guid, the name, a fixed blue colour, the type, a
 * zero and the unit domain are written in that order, and an acknowledgement is checked when a
 * reader is present.
 */
using System;
using System.Drawing;

using Slb.Ocean.Petrel.DomainObject;

using TT.Util;
using TT.Protocol;

namespace TT.Plugins.Export.Command
{
	public class HadfCommand : ExportCommand
	{
		private class HadfType
		{
			public const short OTHER = 0;
			public const short TWT = 2;
			public const short DEPTH = 3;
		}

		private string name;
		private Template template;

		public HadfCommand(string name, Template template)
		{
			this.name = name;
			this.template = template;
		}

		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
		{
			short ttUnit;
			short ttType;

			// Convert template enum.  This is a bit ugly, but converts a time/depth domain
			// template into the corresponding value used by T7.  ("domain" variable name used
			// in TT sense).
			if (template.Equals(Domain.ELEVATION_DEPTH.Template))
			{
				ttUnit = 4;
				ttType = HadfType.DEPTH;
			}
			else if (template.Equals(Domain.ELEVATION_TIME.Template))
			{
				ttUnit = 3;
				ttType = HadfType.TWT;
			}
			else
			{
				// Any other template takes its unit domain from its measurement and gets the OTHER
				// type 0, so only the two elevation templates receive fixed codes.
				ttUnit = TT.Util.TTUnits.GetUDomainForMeasurement(template.UnitMeasurement);
				ttType = HadfType.OTHER;
			}

			Diag.Msg ( 1, "SEND: Sentinel\n");
			writer.WriteSentinel();

			Diag.Msg ( 1, "SEND: HADF request\n");
			writer.Write ( "HADF");

			Diag.Msg ( 1, "SEND: Guid\n");
			writer.Write ( "");

			Diag.Msg ( 1, "SEND: Name {0}\n", name);
			writer.Write ( name);

			Color color = Color.Blue;
			Diag.Msg ( 1, "SEND: Color {0}\n", color);
			writer.Write ( color);

			Diag.Msg ( 1, "SEND: T7 Type 0\n");
			// Unlike ADEF, the type comes before the unit domain here, with a zero short between
			// them.
			writer.Write ( (short)ttType);

			Diag.Msg ( 1, "SEND: T7 Type fixed 0\n");
			writer.Write ((short)0);

			Diag.Msg ( 1, "SEND: T7 Unit domain {0}\n", ttUnit);
			writer.Write ( (short)ttUnit);

			writer.Flush();

			if (reader != null)
			{
				Diag.Msg ( 1, "REC: ack\n");
				string ACK = reader.ReadString();
				Diag.Msg ( 1, "REC: got {0}\n", ACK);

				// Check return message.
				checkAndThrow (ACK);
			}
		}
	}
}
