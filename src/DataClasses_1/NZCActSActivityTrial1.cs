/*
 * Manages the subjects of one activity trial and the measurement data that belongs to their
 * measurements. That data lives in a map from measurement ID to data object. NonSerialized keeps
 * the map out of the trial's own serialized state, and it is written to and read from a separate
 * file named after the trial ID. Subjects register and remove entries here, and
 * LoadMeasurementData reattaches the loaded objects to every measurement by ID. Loading accepts
 * only types from the application's assemblies and from System and System.Collections.Generic in
 * mscorlib.
 */
using Melbelor.ZAF.Base.Service;
using Melbelor.ZAF.Base.Service.DataClasses_1;
using Melbelor.ZAF.Text;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Melbelor.ZAF.Activity.Service.DataClasses_1
{
    [Serializable]
    public class NZCActSActivityTrial1 : NZCBaseSVideoTrialBase1
    {
        /// <summary>
        /// NonSerialized leaves the map out of the trial's serialized form; SaveMeasurementData
        /// stores it instead. IsMeasurementDataLoaded tests this field for null.
        /// </summary>
        [NonSerialized]
        private NZCActSActivityTrialMeasurementData1 m_measurementData;

        /// <summary>
        /// A new trial starts with an empty data map and is marked dirty.
        /// </summary>
        public NZCActSActivityTrial1 ()
        {
            m_measurementData = new NZCActSActivityTrialMeasurementData1 ();
            this.IsDirty = true;
        }

        public ReadOnlyCollection<NZCActSActivitySubject1> Subjects
        {
            get
            {
                List<NZCActSActivitySubject1> lstSubjects = new List<NZCActSActivitySubject1> ();
                lstSubjects.AddRange (m_lstSubjects.Cast<NZCActSActivitySubject1> ());

                return lstSubjects.AsReadOnly ();
            }
        }

        public bool IsMeasurementDataLoaded
        {
            get
            {
                return m_measurementData != null;
            }
        }

        internal NZCActSActivityTrialMeasurementData1 MeasurementData
        {
            get
            {
                return m_measurementData;
            }
        }

        /// <summary>
        /// Creates the requested number of subjects, gives each a generated name and the same pairs
        /// from lstIVValues, then sorts the whole subject list by name. String.Compare orders names
        /// as culture-sensitive text, not by number, so a name ending in 10 sorts before one ending
        /// in 2. Only the new subjects are returned, in creation order.
        /// </summary>
        public List<NZCActSActivitySubject1> AddSubjects (int iNrOfSubjects,
                                                          List<Tuple<long, string>> lstIVValues)
        {
            List<NZCActSActivitySubject1> lstAddedSubjects = new List<NZCActSActivitySubject1> ();

            // Create the number of subjects requested
            for (int i = 0; i < iNrOfSubjects; i++)
            {
                // Create a new subject
                NZCActSActivitySubject1 subject = new NZCActSActivitySubject1 (this);
                subject.Name = GenerateNextSubjectName ();

                // Set the IVs
                foreach (Tuple<long, string> tupleIVValue in lstIVValues)
                {
                    subject.SetVariableValue (tupleIVValue.Item1, tupleIVValue.Item2);
                }

                // Add subject to the trial
                m_lstSubjects.Add (subject);

                lstAddedSubjects.Add (subject);
            }

            // Make sure the subjects are sorted according to their name, alpha-numerically
            m_lstSubjects.Sort ((NZCBaseSSubjectBase1 x, NZCBaseSSubjectBase1 y) =>
            {
                return String.Compare (x.Name, y.Name);
            });

            // Mark this trial as soon as possible dirty
            this.IsDirty = true;

            // Sent event that subject have been added
            EventMediator.Send (ApplicationEvent.NewSubjectsAdded);

            return lstAddedSubjects;
        }

        /// <summary>
        /// Removes each listed subject and the map entries of all its measurements, so the map
        /// holds nothing for deleted subjects; the subjects' own measurement lists are not emptied.
        /// </summary>
        public void DeleteSubjects (List<NZCActSActivitySubject1> lstSubjects)
        {
            // Deleted measurement data
            foreach (NZCActSActivitySubject1 subject in lstSubjects)
            {
                m_lstSubjects.Remove (subject);

                foreach (NZCActSActivityMeasurement1 measurement in subject.Measurements)
                {
                    DeleteMeasurementDataOfMeasurement (measurement);
                }
            }

            // Mark this trial as soon as possible dirty
            this.IsDirty = true;

            EventMediator.Send (ApplicationEvent.SubjectsDeleted);
        }

        /// <summary>
        /// Subjects and the whole data map are cleared together, so both end up empty.
        /// </summary>
        public void DeleteAllSubjects ()
        {
            m_lstSubjects.Clear ();
            MeasurementData.MapMeasurementIDToMeasurementData.Clear ();

            // Mark this trial as soon as possible dirty
            this.IsDirty = true;

            EventMediator.Send (ApplicationEvent.SubjectsDeleted);
        }

        /// <summary>
        /// Called by a subject before a new measurement is listed. The measurement gets a new empty
        /// data object, and the map gets the same object under its ID; the indexer replaces any
        /// entry already stored under that ID.
        /// </summary>
        internal void GenerateMeasurementDataForMeasurement (NZCActSActivityMeasurement1 measurement)
        {
            // Create NZCActSActivityMeasurementData1
            NZCActSActivityMeasurementData1 measurementData = new NZCActSActivityMeasurementData1 ();

            // Assign NZCActSActivityMeasurementData1 to measurement
            measurement.SetData (measurementData);


            // Add NZCActSActivityMeasurementData1 to the mapping
            MeasurementData.MapMeasurementIDToMeasurementData[measurement.ID] = measurementData;
        }

        internal void DeleteMeasurementDataOfMeasurement (NZCActSActivityMeasurement1 measurement)
        {
            // Remove NZCActSActivityMeasurementData1 from mapping
            MeasurementData.MapMeasurementIDToMeasurementData.Remove (measurement.ID);
        }

        /// <summary>
        /// Load the measurement data from file
        /// </summary>
        public bool LoadMeasurementData (string strDataFolder)
        {
            // Init
            bool fResult = true;

            // The file path is the trial ID plus the data file extension inside strDataFolder,
            // which is the same path that SaveMeasurementData writes.
            string savePath = Path.Combine (strDataFolder, ID.ToString () + NZCTxtStrings.DataFileExtension);
            FileStream fStream = null;
            IFormatter formatter = new BinaryFormatter ();
            formatter.Binder = new MeasurementDataBinder ();
            try
            {
                fStream = new FileStream (savePath, FileMode.Open, FileAccess.Read);
                m_measurementData = (NZCActSActivityTrialMeasurementData1)formatter.Deserialize (fStream);
            }
            catch
            {
                // Any failure, such as a missing file or a type the binder rejects, yields false,
                // and m_measurementData keeps its previous value.
                fResult = false;
            }
            finally
            {
                if (fStream != null)
                {
                    fStream.Close ();
                    fStream = null;
                }
            }

            // Attach the data to the measurements
            if (fResult)
            {
                // This runs only after a successful read: each measurement of each subject gets
                // its data object from the map by ID. Every such ID must be in the map, because
                // the dictionary indexer throws otherwise and this loop is outside the try.
                foreach (NZCActSActivitySubject1 subject in m_lstSubjects)
                {
                    foreach (NZCActSActivityMeasurement1 measurement in subject.Measurements)
                    {
                        measurement.SetData (m_measurementData.MapMeasurementIDToMeasurementData[measurement.ID]);
                    }
                }
            }

            return fResult;
        }

        /// <summary>
        /// Save the measurement data to file
        /// </summary>
        public bool SaveMeasurementData (string strDataFolder)
        {
            // Init
            bool fResult = true;
            string savePath = Path.Combine (strDataFolder, ID.ToString () + NZCTxtStrings.DataFileExtension);
            FileStream fStream = null;
            try
            {
                // FileMode.Create overwrites an existing file with the same name; any exception,
                // including one from Serialize, makes the result false.
                fStream = new FileStream (savePath, FileMode.Create);
                IFormatter formatter = new BinaryFormatter ();
                formatter.Serialize (fStream, m_measurementData);
            }
            catch
            {
                fResult = false;
            }
            finally
            {
                if (fStream != null)
                {
                    fStream.Close ();
                    fStream = null;
                }
            }

            // Done
            return fResult;
        }

        /// <summary>
        /// Only allows the types expected in a measurement data file to be deserialized
        /// </summary>
        private sealed class MeasurementDataBinder : SerializationBinder
        {
            /// <summary>
            /// Returning null for an accepted non-generic name leaves the type lookup to the
            /// formatter. A generic name, such as a list of tuples, is resolved here and accepted
            /// only when every type argument passes as well. Any other name throws
            /// SerializationException, which ends the deserialization.
            /// </summary>
            public override Type BindToType (string assemblyName, string typeName)
            {
                if (IsExpectedType (assemblyName, typeName))
                {
                    // Non-generic types are resolved by the formatter itself
                    if (typeName.IndexOf ('[') < 0)
                    {
                        return null;
                    }

                    // Generic types are only allowed when all their type arguments are expected as well
                    Type type = Type.GetType (typeName + ", " + assemblyName, false);
                    if (type != null && HasExpectedTypeArguments (type))
                    {
                        return type;
                    }
                }

                throw new SerializationException ("Unexpected type in measurement data: " + typeName);
            }

            /// <summary>
            /// Strips array and pointer wrappers, then checks each generic argument the same way,
            /// recursing into arguments that are themselves generic; an open generic parameter
            /// fails. Example: a Dictionary of long and the measurement data class passes, because
            /// both arguments are accepted.
            /// </summary>
            private static bool HasExpectedTypeArguments (Type type)
            {
                while (type.HasElementType)
                {
                    type = type.GetElementType ();
                }

                if (!type.IsGenericType)
                {
                    return true;
                }

                foreach (Type typeArgument in type.GetGenericArguments ())
                {
                    Type typeElement = typeArgument;
                    while (typeElement.HasElementType)
                    {
                        typeElement = typeElement.GetElementType ();
                    }

                    if (typeElement.IsGenericParameter ||
                        !IsExpectedType (typeElement.Assembly.FullName, typeElement.FullName) ||
                        !HasExpectedTypeArguments (typeElement))
                    {
                        return false;
                    }
                }

                return true;
            }

            /// <summary>
            /// Accepts any assembly whose simple name starts with Melbelor.ZAF. From mscorlib it
            /// accepts only types directly in System or System.Collections.Generic, except the two
            /// serialization holder types. The name is cut at the first backtick or bracket before
            /// the namespace is taken, so a generic List name is judged by
            /// System.Collections.Generic.
            /// </summary>
            private static bool IsExpectedType (string assemblyName, string typeName)
            {
                if (assemblyName == null || typeName == null)
                {
                    return false;
                }

                string strAssemblyName = new AssemblyName (assemblyName).Name;

                // Types of the application itself
                if (strAssemblyName.StartsWith ("Melbelor.ZAF", StringComparison.Ordinal))
                {
                    return true;
                }

                if (strAssemblyName == "mscorlib")
                {
                    // Strip generic arguments to get the plain type name
                    string strTypeName = typeName;
                    int iEnd = strTypeName.IndexOfAny (new char[] { '`', '[' });
                    if (iEnd >= 0)
                    {
                        strTypeName = strTypeName.Substring (0, iEnd);
                    }

                    int iLastDot = strTypeName.LastIndexOf ('.');
                    // A name with no dot gets an empty namespace and is rejected.
                    string strNamespace = iLastDot >= 0 ? strTypeName.Substring (0, iLastDot) : String.Empty;

                    if ((strNamespace == "System" || strNamespace == "System.Collections.Generic") &&
                        strTypeName != "System.DelegateSerializationHolder" &&
                        strTypeName != "System.UnitySerializationHolder")
                    {
                        return true;
                    }
                }

                return false;
            }
        }
    }
}
