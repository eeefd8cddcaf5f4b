/*
 * Kinds of change to subjects and measurements that EventMediator hands to its listeners.
 */
namespace Melbelor.ZAF.Base.Service
{
    public enum ApplicationEvent
    {
        NewSubjectsAdded,
        SubjectsDeleted,
        NewMeasurementAdded,
        MeasurementUpdated,
        MeasurementDeleted
    }
}
