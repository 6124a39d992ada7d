/*
 * Builds the statistics entries shown for this plug-in's domain objects. GetStatistics tests the
 * object's type and hands it to one private builder, and returns null for any other type. Each
 * builder fills a list of axis items (a property range or an X, Y, Z domain range) and a list of
 * name/value pairs, then wraps both in a Statistics.
 */
using System.Collections.Generic;
using System;

using Slb.Ocean.Petrel.DomainObject;

namespace TT.CDO {
  public class CustomStatisticsFactory : IStatisticsFactory {
    public event EventHandler<StatisticsChangeEventArgs> StatisticsChanged;

    public Statistics GetStatistics(object value) {
      // The checks run in this order, so a TrimeshDomainObject goes to the trimesh builder before
      // the display-method test. The IsAssignableFrom test accepts AbstractDMDomainObject and any
      // of its subclasses.
      if (value is TrimeshDomainObject) return GetTrimeshStatistics(value as TrimeshDomainObject);
      else if (typeof(AbstractDMDomainObject).IsAssignableFrom(value.GetType())) return GetDisplayMethodStatistics(value as AbstractDMDomainObject);
      else if (value is EdWellPathDomainObject) return GetWellPathStatistics(value as EdWellPathDomainObject);
      else if (value is EdVectorFieldDomainObject) return GetVectorFieldStatistics(value as EdVectorFieldDomainObject);
      return null;
    }

    private Statistics GetDisplayMethodStatistics(AbstractDMDomainObject dm) {
      var axis = new List<AxisInfoItem>();
      var more = new List<KeyValuePair<string, string>>();
      // Only continuous display methods get an axis item, taken from their template and attribute
      // range. Other display methods report just the last-modified time.
      if (dm is ContinuousDMDomainObject) {
        var cdm = dm as ContinuousDMDomainObject;
        var pii = new PropertyInfoItem(cdm.Template, cdm.Template.Name, cdm.AttribRange.Min, cdm.AttribRange.Max);
        axis.Add(pii);
      }

      more.Add(new KeyValuePair<string, string>("Last Modified", dm.LastUpdate.ToLocalTime().ToString()));
      return new Statistics(axis, more);
    }

    private Statistics GetTrimeshStatistics(TrimeshDomainObject trimesh) {
      var axis = new List<AxisInfoItem>();
      var more = new List<KeyValuePair<string, string>>();
      var item = new DomainInfoItem(Domain.X, "X", trimesh.Range.X.Min, trimesh.Range.X.Max);
      axis.Add(item);

      item = new DomainInfoItem(Domain.Y, "Y", trimesh.Range.Y.Min, trimesh.Range.Y.Max);
      axis.Add(item);

      // The Z axis is labelled "Depth" only when the trimesh domain is ELEVATION_DEPTH; any other
      // domain is labelled "Time".
      item = new DomainInfoItem(trimesh.Domain, trimesh.Domain.Equals(Domain.ELEVATION_DEPTH) ? "Depth" : "Time", trimesh.Range.Z.Min, trimesh.Range.Z.Max);
      axis.Add(item);

      return new Statistics(axis, more);
    }

    private Statistics GetWellPathStatistics(EdWellPathDomainObject eddw) {
      var axis = new List<AxisInfoItem>();
      var more = new List<KeyValuePair<string, string>>();
      var item = new DomainInfoItem(Domain.X, "X", eddw.Range.X.Min, eddw.Range.X.Max);
      axis.Add(item);

      item = new DomainInfoItem(Domain.Y, "Y", eddw.Range.Y.Min, eddw.Range.Y.Max);
      axis.Add(item);

      // Well paths always report Z as ELEVATION_DEPTH, unlike trimeshes, which take the domain
      // from the object.
      item = new DomainInfoItem(Domain.ELEVATION_DEPTH, "Depth", eddw.Range.Z.Min, eddw.Range.Z.Max);
      axis.Add(item);

      return new Statistics(axis, more);
    }

    private Statistics GetVectorFieldStatistics(EdVectorFieldDomainObject edvf) {
      var axis = new List<AxisInfoItem>();
      var more = new List<KeyValuePair<string, string>>();
      // Magnitude is the first axis item, ahead of the X, Y and Depth ranges.
      AxisInfoItem item = new PropertyInfoItem(edvf.Template, "Magnitude", edvf.magRange.Min, edvf.MagRange.Max);
      axis.Add(item);

      item = new DomainInfoItem(Domain.X, "X", edvf.Range.X.Min, edvf.Range.X.Max);
      axis.Add(item);

      item = new DomainInfoItem(Domain.Y, "Y", edvf.Range.Y.Min, edvf.Range.Y.Max);
      axis.Add(item);

      item = new DomainInfoItem(Domain.ELEVATION_DEPTH, "Depth", edvf.Range.Z.Min, edvf.Range.Z.Max);
      axis.Add(item);

      return new Statistics(axis, more);
    }

    /// <summary>
    /// Answers true for every type passed in.
    /// </summary>
    public bool SupportsStatisticsChangedNotification(System.Type type) {
      return true;
    }
  }
}
