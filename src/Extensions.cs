using System;
using System.Collections.Generic;
using System.Diagnostics;

using DalleRex.CommonData;
using Valmebex.UILibrary;


namespace Valmebex.Logger.DeltaSeries.UI
{
    /// <summary>
    /// Extensions to various other classes that are used only in the UI layer.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Resource name prefixes passed to EnumUIObject along with the EnumLocalisation resources.
        /// </summary>
        private static string DATATYPE_ENUM_PREFIX = "String_Enum_LoggingFunctionEnum_";
        private static string DATAUNITS_ENUM_PREFIX = "String_Enum_DataUnitsEnum_";

        public static bool IsDesignTime()
        {
            // This is true only inside a process named devenv; any other host counts as run time.
            if (Process.GetCurrentProcess().ProcessName == "devenv")
                return true;
            return false;
        }

        /// <summary>
        /// Gets enumeration nodes symbolising data units from these data types.
        /// </summary>
        /// <returns>The list of enumeration nodes</returns>
        public static List<EnumUIObject> GetUIDataUnits(this IEnumerable<LoggingFunctionEnum> dataTypes, bool returnUnits)
        {
            // Each unit gets one EnumUIObject, shared by the unit lists of every data type that
            // can use it, so the same unit is the same object in several Tags.
            Dictionary<DataUnitsEnum, EnumUIObject> existing = new Dictionary<DataUnitsEnum, EnumUIObject>();
            List<EnumUIObject> units = new List<EnumUIObject>();

            // Each data type given adds one node, duplicates included; an empty sequence gives an
            // empty list.
            foreach (LoggingFunctionEnum dataType in dataTypes)
            {
                // Add the data type
                EnumUIObject enumNode = new EnumUIObject(dataType, EnumLocalisation.ResourceManager, DATATYPE_ENUM_PREFIX);

                // When units are not wanted, a node's Tag is left as EnumUIObject set it.
                if (returnUnits == true)
                {
                    // Get the units the default units of this data type can be converted to
                    DataUnitsType[] types = new DataUnitsType(new LoggingFunctionType(dataType).GetDefaultUnits()).GetConvertableUnits();
                    List<EnumUIObject> unitList = new List<EnumUIObject>();
                    foreach (DataUnitsType type in types)
                    {
                        DataUnitsEnum enumItem = (DataUnitsEnum)type;
                        if (existing.ContainsKey(enumItem))
                        {
                            unitList.Add(existing[enumItem]);
                        }
                        else // Must add it
                        {
                            EnumUIObject value = new EnumUIObject(enumItem, EnumLocalisation.ResourceManager, DATAUNITS_ENUM_PREFIX);
                            unitList.Add(value);
                            existing.Add(enumItem, value);
                        }
                    }
                    // Both lists are ordered by display text with culture-sensitive string
                    // comparison, not by enum value.
                    unitList.Sort(CompareEnumUIObjectsByString);
                    enumNode.Tag = unitList;
                }
                units.Add(enumNode);
            }
            units.Sort(CompareEnumUIObjectsByString);
            return units;
        }

        private static int CompareEnumUIObjectsByString(EnumUIObject a, EnumUIObject b)
        {
            return a.DisplayString.CompareTo(b.DisplayString);
        }
    }
}
