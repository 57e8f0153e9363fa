/*
 * Carries a session's ADC delay, which SessionInfo.ToString prints in microseconds.
 */
namespace TalvaBex.DeviceSession
{
    internal class PassiveMatrixSessionExtraData
    {
        public ushort ADCDelay { get; set; }

        public PassiveMatrixSessionExtraData()
        {
        }
    }
}
