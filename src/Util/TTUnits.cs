using System;
using Slb.Ocean.Core;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Units;

namespace TT.Util
{
    /// <summary>
    /// The peer's units and domain codes against the project's. The peer measures lengths in
    /// metres and times in milliseconds; the project stores what the host's unit catalog holds as
    /// the invariant unit of each measurement. A direction of 0 converts project values for the
    /// peer, and 1 converts the peer's values for the project.
    /// </summary>
    public static class TTUnits
    {
        private const short UDOMAIN_Z = 2;
        private const short UDOMAIN_TIME = 3;
        private const short UDOMAIN_DEPTH = 4;
        private const short UDOMAIN_PERMEABILITY = 30;
        private const short TTZ_DOMAIN_TIME = 1;
        private const short TTZ_DOMAIN_DEPTH = 2;

        private static IUnitCatalog Catalog
        {
            get { return CoreSystem.GetService<IUnitService>().GetCatalog("OSDD"); }
        }

        /// <summary>
        /// The peer's unit for a measurement: milliseconds for time, metres for length, otherwise
        /// the project's own unit.
        /// </summary>
        private static IUnit GetPeerUnit(IUnitMeasurement measurement)
        {
            IUnit unit = Catalog.GetInvariantUnit(measurement);
            if (unit.Symbol == "s")
                return Catalog.GetUnit("ms");
            return unit;
        }

        /// <summary>
        /// For the peer: null when the peer's unit is the project's.
        /// </summary>
        public static IUnitConverter GetConverter(IUnitMeasurement measurement)
        {
            return GetConverter(measurement, 0);
        }

        /// <summary>
        /// Null when the peer's unit is the project's, so no conversion is needed.
        /// </summary>
        public static IUnitConverter GetConverter(IUnitMeasurement measurement, int direction)
        {
            IUnit project = Catalog.GetInvariantUnit(measurement);
            IUnit peer = GetPeerUnit(measurement);
            if (peer == project)
                return null;
            return direction == 0 ? PetrelUnitSystem.GetConverter(project, peer) : PetrelUnitSystem.GetConverter(peer, project);
        }

        /// <summary>
        /// As GetConverter, with the peer's unit.
        /// </summary>
        public static IUnitConverter GetConverter(IUnitMeasurement measurement, int direction, out IUnit peerUnit)
        {
            peerUnit = GetPeerUnit(measurement);
            return GetConverter(measurement, direction);
        }

        /// <summary>
        /// The peer's unit domain of a measurement, as GetTemplateForUDomain reads it: time, depth
        /// (any length) and permeability (an area); 0 for any other.
        /// </summary>
        public static short GetUDomainForMeasurement(IUnitMeasurement measurement)
        {
            IUnit unit = Catalog.GetInvariantUnit(measurement);
            if (unit.Symbol == "s")
                return UDOMAIN_TIME;
            if (unit.Symbol == "m")
                return UDOMAIN_DEPTH;
            if (unit.Symbol == "m2")
                return UDOMAIN_PERMEABILITY;
            return 0;
        }

        /// <summary>
        /// From values in the given unit to the project's: null when they are the same.
        /// </summary>
        public static IUnitConverter GetConverter(IUnit from, IUnitMeasurement measurement)
        {
            IUnit project = Catalog.GetInvariantUnit(measurement);
            return from == project ? null : PetrelUnitSystem.GetConverter(from, project);
        }

        public static IUnitConverter GetConverterToUI(Template template)
        {
            return PetrelUnitSystem.GetConverterToUI(template);
        }

        /// <summary>
        /// The template of a peer unit domain: Z in the given domain, time or depth; otherwise the
        /// template named after the attribute, if there is one.
        /// </summary>
        public static Template GetTemplateForUDomain(short udomain, bool isTime, string attribName)
        {
            Template template = GetTemplateForUDomain(udomain, isTime);
            if (template == null && attribName != null)
                template = PetrelSystem.TemplateService.FindTemplateByName(attribName);
            return template;
        }

        public static Template GetTemplateForUDomain(short udomain, bool isTime)
        {
            switch (udomain)
            {
                case UDOMAIN_Z: return isTime ? Domain.ELEVATION_TIME.Template : Domain.ELEVATION_DEPTH.Template;
                case UDOMAIN_TIME: return Domain.ELEVATION_TIME.Template;
                case UDOMAIN_DEPTH: return Domain.ELEVATION_DEPTH.Template;
                default: return PetrelSystem.TemplateService.FindTemplateByName(TTTemplateName(udomain));
            }
        }

        /// <summary>
        /// Makes the template of a peer unit domain that has none yet; GetTemplateForUDomain finds
        /// it from then on. Permeability (30) is an area; the rest carry no unit.
        /// </summary>
        public static Template CreateTTTemplateForUDomain(ITransaction trans, short udomain, bool isTime)
        {
            IUnitMeasurement measurement = Catalog.GetInvariantUnit(null).UnitMeasurement;
            if (udomain == UDOMAIN_PERMEABILITY)
                measurement = Catalog.GetUnit("m2").UnitMeasurement;
            return PetrelSystem.TemplateService.CreateTemplate(TTTemplateName(udomain), measurement);
        }

        private static string TTTemplateName(short udomain)
        {
            return "T7 unit domain " + udomain;
        }

        public static Domain GetDomainForTTZDomain(short ttzDomain)
        {
            switch (ttzDomain)
            {
                case TTZ_DOMAIN_TIME: return Domain.ELEVATION_TIME;
                case TTZ_DOMAIN_DEPTH: return Domain.ELEVATION_DEPTH;
                default: return null;
            }
        }

        public static short GetTTZDomainForDomain(Domain domain)
        {
            return (domain == Domain.ELEVATION_TIME || domain == Domain.TWT) ? TTZ_DOMAIN_TIME : TTZ_DOMAIN_DEPTH;
        }
    }
}
