/*
 * Holds a configuration payload whose configs object carries two string-keyed dictionaries, one of
 * unit records and one of item records, as plain public fields with no logic.
 */
using System.Collections.Generic;

public class ConfigResponse
{
	public ConfigResponse.Configs configs;

    public class Configs
    {
        public ConfigResponse.Configs.Units units;
        public ConfigResponse.Configs.Items items;

        public class UnitsData
        {
            public int code;
            public string map_code;
            public List<string> classes;
            public string Name;
            public int Limit;
            public int FactoryLevel;
            public int RecearchLevel;
            public int MoveSpeed;
            public int HP;
        }

        /// <summary>
        /// Subclassing Dictionary gives the units field a named type; it adds no members of its
        /// own.
        /// </summary>
        public class Units : Dictionary<string, ConfigResponse.Configs.UnitsData>
        {
        }

        public class ItemsData
        {
            public int code;
            public string map_code;
            public List<string> classes;
            public string Name;
            public int BuildTimeD;
            public int BuildTimeH;
            public int BuildTimeM;
            public string BuildResource;
            public int BuildCost;
        }

        /// <summary>
        /// Follows the same pattern as Units, mapping string keys to ItemsData records.
        /// </summary>
        public class Items : Dictionary<string, ConfigResponse.Configs.ItemsData>
        {
        }
    }
}
