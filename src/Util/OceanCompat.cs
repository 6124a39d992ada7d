using System;
using System.Collections.Generic;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Well;

namespace TT.Util
{
	/// <summary>
	/// The host calls whose form changed between host versions, in one place.
	/// </summary>
	public static class OceanCompat
	{
		public static Domain DomainTVD
		{
			get { return Domain.TVD; }
		}

		/// <summary>The seismic a fault stick's point was picked on.</summary>
		public static Slb.Ocean.Data.Hosting.IDomainObject GetFICPContext(Slb.Ocean.Petrel.DomainObject.Seismic.FaultInterpretationPolylinePoint point)
		{
			return point.Context as Slb.Ocean.Data.Hosting.IDomainObject;
		}

		/// <summary>A cell column's index as the grid's settings show it to the user.</summary>
		public static Slb.Ocean.Basics.Index2 ConvertIndexToUI(Slb.Ocean.Petrel.DomainObject.PillarGrid.Grid grid, Slb.Ocean.Basics.Index2 index)
		{
			return grid.ConvertIndexToUI(index);
		}

		public static int GetTrajectoryCount(Trajectory trajectory)
		{
			return new List<TrajectoryPolylineRecord>(trajectory.TrajectoryPolylineRecords).Count;
		}
	}
}
