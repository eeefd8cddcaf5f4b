/*
 * An empty serializable base for measurement settings, declaring no members.
 */
using System;

namespace Melbelor.ZAF.Base.Service.DataClasses_1
{
    [Serializable]
    public class NZCBaseSMeasurementSettingsBase1
    {
    }
}
