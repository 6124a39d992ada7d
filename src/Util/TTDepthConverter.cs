using System;
using Slb.Ocean.Geometry;
using Slb.Ocean.Units;
using Slb.Ocean.Petrel;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel.Seismic;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel.DomainObject.DomainConversion;
using Slb.Ocean.Petrel.DomainObject.Seismic;

namespace TT.Util
{
    /// <summary>
    /// This is the same as PointZConverter but im using a domain driven (model driven)
    /// way to do the converting.
    /// I think its a bit more robust (based on domains rather that manually trying
    /// to figure things out).
    /// </summary>
    public class TTDepthConverter : TTZConverter
    {
        IUnitConverter depthUnitConv;
        IUnitConverter timeUnitConv;
        DomainConversionModel dcModel;
        IDomainConverter t2dDomConv;
        IDomainConverter d2tDomConv;

        // dcModel can be null
        public TTDepthConverter(Domain domain, DomainConversionModel dcModel)
            : base(domain)
        {
            this.dcModel = dcModel;
            IDomainConverterFactory factory = CoreSystem.GetService<IDomainConverterFactory>();
            t2dDomConv = d2tDomConv = null;
            // Converters are built only for time or depth domains with a model. Otherwise both
            // stay null and conversions fall back to the base class.
            if (DomUtils.IsTimeDepthDomain(domain) && dcModel != null)
            {
                if (IsTimeDomain(domain))
                {
                    // Both branches pick the same direction. The direction follows whether the
                    // model was built from time, so dir always means time to depth and its reverse
                    // means depth to time.
                    ConversionDirection dir = IsTimeDomain(dcModel.FromDomainAsBuilt)
                                            ? ConversionDirection.fromFromDomainToToDomainAsDesigned
                                            : ConversionDirection.fromToDomainAsDesignedToFromDomain;
                    if (factory.CanCreateConverter(dcModel, dir))
                        t2dDomConv = factory.CreateConverter(dcModel, dir);

                    // The reverse direction may be unavailable while the forward one exists. In
                    // that case only t2dDomConv is set, and CanConvertToTime then depends on the
                    // domain alone.
                    if (factory.CanCreateConverter(dcModel, GetReverseDir(dir)))
                        d2tDomConv = factory.CreateConverter(dcModel, GetReverseDir(dir));
                }
                else
                {
                    ConversionDirection dir = IsTimeDomain(dcModel.FromDomainAsBuilt)
                                            ? ConversionDirection.fromFromDomainToToDomainAsDesigned
                                            : ConversionDirection.fromToDomainAsDesignedToFromDomain;
                    if (factory.CanCreateConverter(dcModel, dir))
                        t2dDomConv = factory.CreateConverter(dcModel, dir);

                    if (factory.CanCreateConverter(dcModel, GetReverseDir(dir)))
                        d2tDomConv = factory.CreateConverter(dcModel, GetReverseDir(dir));
                }
            }
            Diag.Msg(1, "Created domain T->D converter {0} and domain D->T converter {1} for model {2} and domain {3}\n", 
                        t2dDomConv, d2tDomConv, dcModel != null ? dcModel.Name : null, domain);
            if (t2dDomConv != null)
                Diag.Msg(1, "T->D converting from {0} -> {1}\n", t2dDomConv.FromDomain, t2dDomConv.ToDomain);
            if (d2tDomConv != null)
                Diag.Msg(1, "D->T converting from {0} -> {1}\n", d2tDomConv.FromDomain, d2tDomConv.ToDomain);
            // The unit converters follow the output domain of each direction, so scaling matches
            // the units the domain converter produces.
            depthUnitConv = t2dDomConv != null ? TTUnits.GetConverter(t2dDomConv.ToDomain.UnitMeasurement) : null;
            timeUnitConv = d2tDomConv != null ? TTUnits.GetConverter(d2tDomConv.ToDomain.UnitMeasurement) : null;
        }
        public bool CanConvertToDepth(Domain domain)
        {
            // A depth domain always reports true, because no converter is needed to stay in depth.
            // A time domain needs t2dDomConv.
            return DomUtils.IsTimeDepthDomain(domain) && (!IsTimeDomain(domain) || t2dDomConv != null);
        }
        public bool CanConvertToTime(Domain domain)
        {
            // A time domain always reports true. A depth domain needs d2tDomConv.
            return DomUtils.IsTimeDepthDomain(domain) && (IsTimeDomain(domain) || d2tDomConv != null);
        }

        public Point3[] ConvertToDepth(Point3[] xyz)
        {
            return Convert(xyz, t2dDomConv, depthUnitConv, zFact, true);
        }
        public Point3[] ConvertToTime(Point3[] xyz)
        {
            return Convert(xyz, d2tDomConv, timeUnitConv, zFact, false);
        }
        
        public bool IsTimeDomain(Domain srcDomain)
        {
            // Only ELEVATION_TIME and TWT count as time. Every other domain, including
            // non-time-depth domains, is treated as depth here.
            return (srcDomain == Domain.ELEVATION_TIME || srcDomain == Domain.TWT);
        }

        // NOTE - we need to know if the z units of the dest side of the conversion reverse vs
        // the Z direction that is used by Ocean (down is positive)
        // If we know the units of the converter (ie. DOMAIN_UNIT_US_FEET (mostly)) then we can
        // assume that it has a reverse z axis.
        // It seems that ocean lines are expected to always be in TIME and DEPTH, but there are
        // some non-ocean lines that can be in feet or meters (so those the unit conversion
        // always depends on).
        // Only the ocean lines we assume to have z+ = down.
        // This is done with the zFact (and elevation).
        private ConversionDirection GetReverseDir(ConversionDirection dir)
        {
            return dir == ConversionDirection.fromFromDomainToToDomainAsDesigned
                            ? ConversionDirection.fromToDomainAsDesignedToFromDomain
                            : ConversionDirection.fromFromDomainToToDomainAsDesigned;
        }

        private Point3[] Convert(Point3[] pts, IDomainConverter domConv, IUnitConverter domUnitConv, double domZFact, bool t2d)
        {
            Point3[] convXy = pts;
            // Domain conversion runs only when the converter's target kind (time or depth) differs
            // from this instance's domain. If the converter already lands in the same kind, the
            // base-class Convert path is used instead.
            if (domConv != null && IsTimeDomain(domConv.ToDomain) != IsTimeDomain(domain))
            {
                convXy = domConv.Convert(pts);
                // using domConv.ToDomain because ConvertZ converts to "domain"
                for(int i=0; i<convXy.Length; i++)
                {
                    // Without a unit converter, Z keeps the converter's own units.
                    double z = domUnitConv != null ? domUnitConv.Convert(convXy[i].Z) : convXy[i].Z;
                    // The instance zFact is applied, not the domZFact parameter. Example: a
                    // converted Z of 1000 with zFact -1 is stored as -1000.
                    z *= zFact;
                    // X and Y are taken from the input points, and only Z comes from the
                    // converter. This relies on pts and convXy having equal lengths.
                    convXy[i] = new Point3( pts[i].X, pts[i].Y, z);
                }
            }
            else if (t2d && !IsTimeDomain(domain) || !t2d && IsTimeDomain(domain))
            {
                convXy = Convert(pts);
            }
            return convXy;
        }
    }
}
