using System.Linq;

using Slb.Ocean.Core;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.DomainConversion;

using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Export.Command
{
	/// <summary>
	/// Sends the triangles of a model's fault or horizon in the layout the import side's STRI
	/// reads: the header (no special surface type, no scenario) and data mask, then after an
	/// "OK" the meshes.
	/// </summary>
	public class STriCommand : TriCommand
	{
		private SurfaceHost host;
		private string name;

		public STriCommand(IIdentifiable surface, string name, DomainConversionModel dcModel, Domain domain, short dataFormat)
			: base(dcModel, domain, dataFormat)
		{
			host = new SurfaceHost(surface);
			this.name = name;
			meshes = host.Meshes.Select(m => new TriMesh(m)).ToList();
		}

		public override void Invoke(DataReader reader, DataWriter writer, UCProgress progress)
		{
			short mask = SurfaceHost.Mask(domain, dcModel, dataFormat);
			Diag.Msg(1, "SEND: Sentinel\n");
			writer.WriteSentinel();
			Diag.Msg(1, "SEND: STRI request\n");
			writer.Write("STRI");
			Diag.Msg(1, "SEND: {0} {1}, type {2}\n", host.Guid, name, host.HostType);
			writer.Write(host.Guid);
			writer.Write(name);
			writer.Write(host.HostType);
			if (ExportVersion >= 18)
				writer.Write((short)0);
			host.WriteList(writer);
			if (ExportVersion >= 16)
				writer.Write("");
			Diag.Msg(1, "SEND: Data mask {0}\n", mask);
			writer.Write(mask);
			writer.Flush();
			if (!Acknowledged(reader))
				return;
			WriteMeshes(meshes, mask, reader, writer, progress);
			writer.Flush();
			Acknowledged(reader);
		}
	}
}
