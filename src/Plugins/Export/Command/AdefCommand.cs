/*
 * Sends one well log version's attribute definition to a T7 server as an ADEF request. Invoke
 * derives a unit domain from the template's measurement and a type code from the template name. It
 * adjusts both for export versions below 20, then writes the fields in a fixed order and flushes.
 * When a reader is present, it reads one acknowledgement string and passes it to checkAndThrow.
 */
using System;
using System.Drawing;

using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slb.Ocean.Units;

using TT.Util;
using TT.Protocol;

namespace TT.Plugins.Export.Command
{
	public class AdefCommand : ExportCommand
	{
		/// <summary>
		/// Members after UNDEF count up from zero, so VSHALE is 0 and GAMMARAY is 8. These numbers
		/// are sent on the wire as a short.
		/// </summary>
		private enum TTAdefType
		{
			UNDEF = -1,		VSHALE,					POROSITY,						PERMEABILITY,			NETTOGROSS,
			FEPRESSURE,		INTVELOCITY,			DENSITY,						DIPAZI,					GAMMARAY
		}

		private WellLogVersion adef;

		public AdefCommand( WellLogVersion adef)
		{
			this.adef = adef;
		}

		public override void Invoke(DataReader reader, DataWriter writer , UCProgress progress)
		{
			short ttUnit = TT.Util.TTUnits.GetUDomainForMeasurement(adef.Template.UnitMeasurement);
			short ttAdefType = GetTTAdefType();

			// Adjust info if dealing with an old t7 server
			if (ExportCommand.ExportVersion < 20)
			{
				if (ttUnit == 43)
					ttUnit = 63;

				if (ttAdefType == (short)TTAdefType.GAMMARAY)
					ttAdefType = (short)TTAdefType.UNDEF;
			}

				// Send ADEF info to the server.
			IUnit tmpUnit;
			// Only the out unit is used below; its symbol is written right after the unit domain.
			IUnitConverter unitConv = TTUnits.GetConverter(adef.Template.UnitMeasurement, 0, out tmpUnit);

			Diag.Msg ( 1, "SEND: Sentinel\n");
			writer.WriteSentinel();

			Diag.Msg ( 1, "SEND: ADEF request\n");
			writer.Write ( "ADEF");

			Diag.Msg ( 1, "SEND: Guid\n");
			// An empty string fills the guid slot so the later positional fields keep their
			// places.
			writer.Write ( "");

			Diag.Msg ( 1, "SEND: Name {0}\n", adef.Name);
			writer.Write ( adef.Name);

			Color adefColor = DomUtils.GetDomainObjectColor(adef);
			Diag.Msg ( 1, "SEND: Color {0}\n", adefColor);
			writer.Write ( adefColor);

			Diag.Msg ( 1, "SEND: T7 Unit domain {0}\n", ttUnit);
			writer.Write ( (short)ttUnit);

			Diag.Msg ( 1, "SEND: Unit {0}\n", tmpUnit.Symbol);
			writer.Write ( tmpUnit.Symbol);

			Diag.Msg ( 1, "SEND: T7 Type {0}\n", ttAdefType);
			writer.Write ( (short)ttAdefType);

			Diag.Msg ( 1, "SEND: T7 Active state 0\n");
			writer.Write ((short)0);

			Diag.Msg ( 1, "SEND: Colourbar included 0\n");
			writer.Write ( (short)0);

			Diag.Msg ( 1, "SEND: UWA enabled 0\n");
			writer.Write ( (short)0);

			writer.Flush();

			// With no reader, the request is written without waiting for a reply.
			if (reader != null)
			{
				Diag.Msg ( 1, "REC: ack\n");
				string ACK = reader.ReadString();
				Diag.Msg ( 1, "REC: got {0}\n", ACK);

				// Check return message.
				checkAndThrow (ACK);
			}
		}
		
		/// <summary>
		/// Gets the Petrel template name match to my T7 adef type defines
		/// </summary>
		private short GetTTAdefType()
		{
			string templateName = adef.Template.Name;
			// Matching is exact and case-sensitive, and any other name gives UNDEF (-1). For
			// example, "Gamma ray" yields 8, which Invoke then turns into -1 when the export
			// version is below 20.
			if (templateName == "VShale")
				return (short)TTAdefType.VSHALE;
			else if (templateName == "Porosity")
				return (short)TTAdefType.POROSITY;
			else if (templateName == "Permeability")
				return (short)TTAdefType.PERMEABILITY;
			else if (templateName == "Net/Gross")
				return (short)TTAdefType.NETTOGROSS;
			else if (templateName == "Interval velocity")
				return (short)TTAdefType.INTVELOCITY;
			else if (templateName == "Density")
				return (short)TTAdefType.DENSITY;
			else if (templateName == "Dip azimuth")
				return (short)TTAdefType.DIPAZI;
			else if (templateName == "Gamma ray")
				return (short)TTAdefType.GAMMARAY;
			return (short)TTAdefType.UNDEF;
		}
	}
}
