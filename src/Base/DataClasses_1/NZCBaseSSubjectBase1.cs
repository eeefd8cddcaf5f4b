/*
 * A subject of a trial, with a name, its measurements and string values of independent variables
 * keyed by variable ID. The trial's dirty flag and frame rate are reached through it.
 */
using System;
using System.Collections.Generic;

namespace Melbelor.ZAF.Base.Service.DataClasses_1
{
    [Serializable]
    public class NZCBaseSSubjectBase1
    {
        protected NZCBaseSVideoTrialBase1 m_trial;
        /// <summary>
        /// Protected so derived subjects can add and remove their measurements here.
        /// </summary>
        protected List<NZCBaseSMeasurementBase1> m_lstMeasurements;
        private string m_strName;
        private Dictionary<long, string> m_mapVariableIDToValue;

        public NZCBaseSSubjectBase1 (NZCBaseSVideoTrialBase1 trial)
        {
            m_trial = trial;
            m_lstMeasurements = new List<NZCBaseSMeasurementBase1> ();
            m_mapVariableIDToValue = new Dictionary<long, string> ();
        }

        public string Name
        {
            get
            {
                return m_strName;
            }
            set
            {
                m_strName = value;
            }
        }

        public bool IsTrialDirty
        {
            get
            {
                return m_trial.IsDirty;
            }
            // Sets the flag of the whole trial, which all its subjects share.
            set
            {
                m_trial.IsDirty = value;
            }
        }

        internal double TrialFrameRate
        {
            get
            {
                return m_trial.FrameRate;
            }
        }

        /// <summary>
        /// Keeps the value of an independent variable
        /// </summary>
        public void SetVariableValue (long lVariableID, string strValue)
        {
            // Setting an ID that already has a value replaces that value.
            m_mapVariableIDToValue[lVariableID] = strValue;
        }

        public string GetVariableValue (long lVariableID)
        {
            // Throws KeyNotFoundException for an ID that was never set.
            return m_mapVariableIDToValue[lVariableID];
        }
    }
}
