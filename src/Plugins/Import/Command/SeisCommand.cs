/*
 * Shared base for seismic import commands: it maps the short sample-format codes sent by the
 * client to a per-sample byte size and to the .NET element type for Petrel storage. Any code other
 * than 8-bit or 16-bit integer is treated as 32-bit float.
 */
using TT.Protocol;
using TT.Util;

namespace TT.Plugins.Import.Command
{
    public abstract class SeisCommand : Command
    {

        #region CONSTRUCTORS

        public SeisCommand(short importMode) : base(importMode)
        {
        }

        #endregion

        /// <summary>
        /// These values match the short format codes read from the client, which are compared after
        /// casting to short.
        /// </summary>
        protected enum TTSampleType : int
        {
            BGL_8I = 1,
            BGL_16I = 2,
            BGL_32F = 4
        }

        /// <summary>
        /// Bytes per sample, used only for size estimates. Unknown codes count as 4 bytes.
        /// </summary>
        protected int GetTTSampleSize(short sampType)
        {
            int ret;
            switch (sampType)
            {
                case (short)TTSampleType.BGL_8I: ret = 1; break;
                case (short)TTSampleType.BGL_16I: ret = 2; break;
                default: ret = 4; break;
            }
            return ret;
        }

        /// <summary>
        /// The initial typeof(float) is always replaced by the switch; unknown codes fall to
        /// Single.
        /// </summary>
        protected System.Type GetTypeForBGLSampleFormat(short bglSampFormat)
        {
            System.Type ret = typeof(float);
            switch (bglSampFormat)
            {
                case (short)TTSampleType.BGL_8I:
                    ret = typeof(System.SByte);
                    break;
                case (short)TTSampleType.BGL_16I:
                    ret = typeof(System.Int16);
                    break;
                default:
                    ret = typeof(System.Single);
                    break;
            }
            return ret;
        }

    }
}
