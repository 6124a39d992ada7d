/*
 * Holds export settings: whether to stop on the first error, the domain conversion model, a data
 * format code and a name-generation code. It only stores values, and no property checks its input.
 */
using Slb.Ocean.Basics;
using Slb.Ocean.Petrel.DomainObject;
using Slb.Ocean.Petrel;
using Slb.Ocean.Petrel.DomainObject.DomainConversion;
using Slb.Ocean.Units;

namespace TT.Plugins.Export
{
	public class ExportData
	{
		/// <summary>
		/// Codes for DataFormat: time only, depth only, or both.
		/// </summary>
		public const short DATA_FORMAT_TIMEONLY = 0;
		public const short DATA_FORMAT_DEPTHONLY = 1;
		public const short DATA_FORMAT_TIMEANDDEPTH = 2;

		DomainConversionModel dcModel;
		bool abortOnError;
		short dataFormat;
		short nameGen;

		public bool AbortOnError {
			get {
				return this.abortOnError;
			}
			set {
				this.abortOnError = value;
			}
		}

		public DomainConversionModel DCModel {
			get {
				return this.dcModel;
			}
			set {
				this.dcModel = value;
			}
		}

		public short DataFormat {
			get {
				return this.dataFormat;
			}
			set {
				this.dataFormat = value;
			}
		}

		public short NameGen {
			get {
				return this.nameGen;
			}
			set {
				this.nameGen = value;
			}
		}
	}
}
