using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using Slb.Ocean.Core;
using Slb.Ocean.Geometry;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.DomainConversion;
using Slb.Ocean.Petrel.DomainObject.FrameworkModeling;
using Slb.Ocean.Petrel.DomainObject.StructuralGeology;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
	/// <summary>
	/// What SPTS and STRI send of a model's fault or horizon (a final or initial fault, a
	/// structural model's horizon, or a framework's fault or horizon model): its guid, host type,
	/// colour, the list its FPLN or HRZN names, and its meshes.
	/// </summary>
	internal class SurfaceHost
	{
		public string Guid;
		public short HostType;
		public Color Color;
		public string ListGuid;
		public string ListName;
		public List<IndexedTriangleMesh> Meshes;

		public SurfaceHost(IIdentifiable surface)
		{
			IIdentifiable list;
			if (surface is FinalFault)
			{
				HostType = CDAType.FPLN;
				list = ((FinalFault)surface).StructuralModel;
				Meshes = new List<IndexedTriangleMesh> { ((FinalFault)surface).IndexedTriangleMesh };
			}
			else if (surface is InitialFault)
			{
				HostType = CDAType.FPLN;
				list = ((InitialFault)surface).FaultFramework;
				Meshes = new List<IndexedTriangleMesh> { ((InitialFault)surface).IndexedTriangleMesh };
			}
			else if (surface is Horizon)
			{
				HostType = CDAType.HRZN;
				list = ((Horizon)surface).StructuralModel;
				Meshes = new List<IndexedTriangleMesh> { ((Horizon)surface).IndexedTriangleMesh };
			}
			else
			{
				ModelRepresentation model = (ModelRepresentation)surface;
				HostType = model is FaultModel ? CDAType.FPLN : CDAType.HRZN;
				list = model.StructuralFramework;
				Meshes = model.IndexedTriangleMeshes.ToList();
			}
			Guid = DroidMapper.Instance.GetGuid(surface, true);
			Color = DomUtils.GetDomainObjectColor(surface);
			ListGuid = DroidMapper.Instance.GetGuid(list, true);
			ListName = DomUtils.GetDomainObjectName(list);
		}

		/// <summary>The Z domains to send: those of the chosen format that the surface's domain converts to.</summary>
		public static short Mask(Domain domain, DomainConversionModel dcModel, short dataFormat)
		{
			TTDepthConverter zconv = new TTDepthConverter(domain, dcModel);
			short mask = 0;
			if (dataFormat != 1 && zconv.CanConvertToTime(domain))
				mask |= ExportCommand.DATA_MASK_TIME;
			if (dataFormat != 0 && zconv.CanConvertToDepth(domain))
				mask |= ExportCommand.DATA_MASK_DEPTH;
			if (mask == 0)
				throw new ServerException("ERR-W: no valid data to export for target Z domain");
			return mask;
		}

		/// <summary>The colour and list, which the peer reads from protocol 12.</summary>
		public void WriteList(DataWriter writer)
		{
			if (ExportCommand.ExportVersion < 12)
				return;
			Diag.Msg(1, "SEND: Color {0}, list {1} {2}\n", Color.ToArgb(), ListGuid, ListName);
			writer.Write(Color);
			writer.Write(ListGuid);
			writer.Write(ListName);
		}
	}

	/// <summary>
	/// Sends the vertices of a model's fault or horizon in the layout the import side's SPTS
	/// reads: the header and data mask, then after an "OK" the points.
	/// </summary>
	public class SPtsCommand : PtsCommand
	{
		private SurfaceHost host;
		private string name;
		private short dataFormat;

		public SPtsCommand(IIdentifiable surface, string name, DomainConversionModel dcModel, Domain domain, short dataFormat)
			: base(dcModel, domain)
		{
			host = new SurfaceHost(surface);
			this.name = name;
			this.dataFormat = dataFormat;
		}

		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
		{
			short mask = SurfaceHost.Mask(domain, dcModel, dataFormat);
			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();
			Diag.Msg(1, "SEND: SPTS request\n");
			writer.Write("SPTS");
			Diag.Msg(1, "SEND: {0} {1}, type {2}\n", host.Guid, name, host.HostType);
			writer.Write(host.Guid);
			writer.Write(name);
			writer.Write(host.HostType);
			host.WriteList(writer);
			Diag.Msg(1, "SEND: Data mask {0}\n", mask);
			writer.Write(mask);
			writer.Flush();
			if (Acknowledged(reader))
				WritePoints(host.Meshes.SelectMany(m => m.Vertices).ToList(), mask, reader, writer, progress);
		}
	}
}
