/*
 * Announces a container object as a LIST request: its guid, name, type code and color, followed by
 * a single acknowledgement. Each constructor accepts one kind of domain object and resolves its
 * guid and display color. Fault frameworks and patch sets always send 18, model collections 71 and
 * borehole collections 31. The remaining constructors send the type the caller supplies.
 */
using System;
using System.Drawing;

using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.FrameworkModeling;
using Slb.Ocean.Petrel.DomainObject.Seismic;
using Slb.Ocean.Petrel.DomainObject.StructuralGeology;
using Slb.Ocean.Petrel.DomainObject.Well;
using Slborg = Slb.Ocean.Petrel.Organizer;
using StructuralFramework = Slb.Ocean.Petrel.DomainObject.FrameworkModeling.StructuralFramework;

using TT.Protocol;

using BL = TT.Util;
using Diag = TT.Util.Diag;

namespace TT.Plugins.Export.Command
{
	public class ListCommand : ExportCommand
	{
		private string guid;
		private string name;
		private short type;
		/// <summary>
		/// Display color of the source object, written as a Color and logged as its ARGB integer.
		/// </summary>
		Color color;

		public ListCommand(StructuralModel model, string name, short listType)
		{
			type = listType;
			this.name = name;
			guid = BL.DroidMapper.Instance.GetGuid(model, true);
			color = BL.DomUtils.GetDomainObjectColor(model);
		}

		public ListCommand(FaultFramework fmwk, string name)
		{
			type = 18;
			this.name = name;
			guid = BL.DroidMapper.Instance.GetGuid(fmwk, true);
			color = BL.DomUtils.GetDomainObjectColor(fmwk);
		}

		public ListCommand(StructuralFramework fw, string name, short listType)
		{
			type = listType;
			this.name = name;
			guid = BL.DroidMapper.Instance.GetGuid(fw, true);
			color = BL.DomUtils.GetDomainObjectColor(fw);
		}

		public ListCommand(FaultPatchSet patchset, string name)
		{
			type = 18;
			this.name = name;
			guid = BL.DroidMapper.Instance.GetGuid(patchset, true);
			color = BL.DomUtils.GetDomainObjectColor(patchset);
		}

		public ListCommand(ModelCollection coll, string name)
		{
			type = 71;
			this.name = name;
			guid = BL.DroidMapper.Instance.GetGuid(coll, true);
			color = BL.DomUtils.GetDomainObjectColor(coll);
		}

		public ListCommand(SeismicCollection coll, string name, short listType)
		{
			type = listType;
			this.name = name;
			guid = BL.DroidMapper.Instance.GetGuid(coll, true);
			color = BL.DomUtils.GetDomainObjectColor(coll);
		}

		public ListCommand(SurveyCollection coll, string name, short listType)
		{
			type = listType;
			this.name = name;
			guid = BL.DroidMapper.Instance.GetGuid(coll, true);
			color = BL.DomUtils.GetDomainObjectColor(coll);
		}

		public ListCommand(Collection coll, string name, short listType)
		{
			type = listType;
			this.name = name;
			guid = BL.DroidMapper.Instance.GetGuid(coll, true);
			color = BL.DomUtils.GetDomainObjectColor(coll);
		}

		public ListCommand(BoreholeCollection coll, string name)
		{
			type = 31;
			this.name = name;
			guid = BL.DroidMapper.Instance.GetGuid(coll, true);
			color = BL.DomUtils.GetDomainObjectColor(coll);
		}

		public ListCommand(InterpretationCollection coll, string name, short listType)
		{
			type = listType;
			this.name = name;
			guid = BL.DroidMapper.Instance.GetGuid(coll, true);
			color = BL.DomUtils.GetDomainObjectColor(coll);
		}

		/// <summary>
		/// Sends every field in one flush, then waits for a single acknowledgement if a reader
		/// exists.
		/// </summary>
		public override void Invoke(DataReader reader, DataWriter writer, BL.UCProgress progress)
		{
			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();

			Diag.Msg(1, "SEND: LIST request\n");
			writer.Write("LIST");

			Diag.Msg(1, "SEND: Guid {0}\n", guid);
			writer.Write(guid);

			Diag.Msg(1, "SEND: Name {0}\n", name);
			writer.Write(name);

			Diag.Msg(1, "SEND: Type {0}\n", type);
			writer.Write(type);

			Diag.Msg(1, "SEND: Color {0}\n", color.ToArgb());
			writer.Write(color);

			writer.Flush();

            if (reader != null)
			{
				Diag.Msg(1, "REC: ack\n");
				string ack = reader.ReadString();
				Diag.Msg(1, "REC: got {0}\n", ack);

				checkAndThrow(ack);
			}
		}
	}
}
