using System;
using System.Collections.Generic;
using System.Text;

using Slb.Ocean.Basics;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.Shapes;
using Slb.Ocean.Geometry;

using TT.Util;
using TT.Protocol;

namespace TT.Plugins.Export.Command
{
	/// <summary>
	/// Helpers that read named property values from surfaces and point sets, and turn them into
	/// vertex Z values.
	/// </summary>
	public abstract class PropCommand : ExportCommand
	{
		protected List<double> GetSurfaceDomainPropertyPoints(Surface surf, Domain domain, string name, int numSurfPoints)
		{
			SurfaceProperty theProp = null;
			List<double> ret = null;

			// Takes the first property whose template and name both match; returns null when none
			// match.
			foreach (SurfaceProperty prop in surf.Properties)
			{
				if (prop.Template.Equals(domain.Template) && prop.Name.Equals(name))
				{
					theProp = prop;
					break;
				}
			}

			if (theProp != null)
			{
				ret = new List<double>();

				// Check all values are valid.  If there's any missing value, we simply cannot produce a solid grid.
				StructuredSurface structSurf = surf as StructuredSurface;
				RegularHeightFieldSurface heightSurf = surf as RegularHeightFieldSurface;
				foreach (SurfacePropertySample sample in theProp.Samples)
				{
					// Any sample at an undefined grid node makes the whole result null, because a
					// full grid is needed.
					if ((structSurf != null && structSurf.PositionAtIndex(new Index2(sample.I, sample.J)) == Point3.Null) ||
						(heightSurf != null && Double.IsNaN(heightSurf[sample.I, sample.J])))
					{
						ret = null;
						break;
					}
					ret.Add(sample.Value);
				}

				// Paranoid sanity check
				if (ret != null && ret.Count != numSurfPoints)
					ret = null;
			}

			return ret;
		}

		protected List<double> GetPointSetDomainPropertyPoints(PointSet ps, Domain domain, string name)
		{
			PointProperty theProp = null;
			List<double> ret = null;

			// Values are taken in record order with no check against the point count.
			foreach (PointProperty prop in ps.Properties)
			{
				if (prop.Template.Equals(domain.Template) && prop.Name.Equals(name))
				{
					theProp = prop;
					break;
				}
			}

			if (theProp != null)
			{
				ret = new List<double>();
				List<Point3> pts = new List<Point3>(ps.Points);
				foreach (PointPropertyRecord record in theProp.Records)
					ret.Add(record.Value);
			}

			return ret;
		}
		
		/// <summary>
		/// Convert an array of 3D points with (x, y, t) or (x, y, z) values to relevant units.
		/// </summary>
		/// <param name="ptArr">Input point array</param>
		/// <param name="prop">Property values to use instead of the point geometry</param>
		/// <returns>Array of vertex z values.</returns>
		protected double[] GetVertexTimeDepthArray(Point3[] ptArr, List<double> prop, TTDepthConverter tdConv, TTZConverter zConv, short dataType)
		{
			double[] vertArr = null;
			// A dataType of 0 returns null.
			if (dataType != 0)
			{
				// Property values are already in the target domain and only need unit conversion
				// through zConv.
				if (prop != null) // prop has been taken from a property, and therefore has a different domain
				{
					vertArr = zConv.Convert(prop.ToArray());
				}
				else // t7 vertices just come from the petrel geometry
				{
					// Depth or time depends on original data type
					Point3[] pp = (dataType == 2) ? tdConv.ConvertToDepth(ptArr) : tdConv.ConvertToTime(ptArr);
					vertArr = new double[pp.Length];
					for (int i = 0; i < pp.Length; i++)
						vertArr[i] = pp[i].Z;
				}
			}
			return vertArr;
		}
	}
}
