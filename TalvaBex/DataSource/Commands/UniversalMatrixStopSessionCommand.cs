/*
 * Builds the one-byte stop request and turns a reply whose first byte echoes that code into a
 * boolean status.
 */
using System;
using System.Threading;

using TalvaBex.Helpers;
using TalvaBex.Enumerations;

namespace TalvaBex.DataSource.Commands
{
    /// <summary>
    /// Stops the current session. Any reply starting with 0x35 is accepted, and the result is true
    /// only when the status byte is 0.
    /// </summary>
    public class UniversalMatrixStopSessionCommand : ACommand
    {
        #region ACommand impl
        public override CommandType Type
        {
            get { return CommandType.UniversalMatrixStopSessionCommand; }
        }
        #endregion

        #region Methods
        public override byte[] ToByteArray()
        {
            return new byte[] { IdUniversalMatrixStopSessionCommand };
        }

        #region Response
        protected override bool ParseResponse(byte[] data, out object result)
        {
            result = null;
            try
            {
                // A one-byte reply makes data[1] throw, and the catch then returns false with a
                // null result, the same as an unrecognised reply.
                if (data[0] == IdUniversalMatrixStopSessionCommand)
                {
                    // Returning true only means the reply was recognised. For example, status 0x01
                    // gives true with result false.
                    result = (data[1] == 0x00);
                    return true;
                }
            }
            catch
            {
                result = null;
                return false;
            }
            // Any other first byte returns false and leaves result null.
            return false;
        }

        public override int Timeout
        {
            get;
            set;
        } = 3000;
        #endregion
        #endregion
    }
}
