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

		public static int GetTrajectoryCount(Trajectory trajectory)
		{
			return new List<TrajectoryPolylineRecord>(trajectory.TrajectoryPolylineRecords).Count;
		}
	}
}
