/*
 * Acquisition state of a measurement; new and reset measurements are NotAcquired.
 */
namespace Melbelor.ZAF.Base.Service
{
    public enum MeasurementAcquisitionStatus
    {
        NotAcquired,
        Acquired
    }
}
