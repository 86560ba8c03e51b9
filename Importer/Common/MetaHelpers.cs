using System.Collections.Generic;
using System.Data;
using System.Linq;
using System;


namespace DorneRen.Common
{
    public class MetaHelpers
    {
        
        /// <summary>
        /// Fills the display fields from the meta list. Names not in the list fall back to "New",
        /// "Estimate" and "New Estimate"; the other fields fall back to empty.
        /// </summary>
        public static MetaFilled FillMetaData(List<MetaType> metaList)
        {
            var fullMeta = MetaToDict(metaList);
            var result = new MetaFilled();

            if (fullMeta != null)
            {
                result.FirstName = fullMeta.ContainsKey("first_name") ? fullMeta["first_name"].Value : "New";
                result.LastName = fullMeta.ContainsKey("last_name") ? fullMeta["last_name"].Value : "Estimate";
                result.FullName = fullMeta.ContainsKey("customer_name") ? fullMeta["customer_name"].Value : "New Estimate";
                result.Address = fullMeta.ContainsKey("address") ? fullMeta["address"].Value : "";
                result.PhoneNum = fullMeta.ContainsKey("phone_number") ? fullMeta["phone_number"].Value : "";
                result.ClaimNum = fullMeta.ContainsKey("claim_number") ? fullMeta["claim_number"].Value : "";
                result.CreatedBy = fullMeta.ContainsKey("created_by") ? fullMeta["created_by"].Value : "";
            }

            return result;
        }

        /**
                 * This method will add parameter correctly, so no sql injections can happen
                 * @example: because of sql structure we need to add 2 operators to function - column and ?(the value will be loaded in this place)
                 * firstSql and secondSql should contain commands like  @tableName and ?(respectively)
                 * metadata is the dictionary with parameters|when its empty the method handles it correctly
                 * ---
                 * you can add default value if needed
                 */
        public static void AddMetaParameter(IDbCommand cmd, string key, string column, ref string firstSql, ref string secondSql, Dictionary<string, MetaType> metadata, string defValue = "")
        {
            // Adds nothing when the key is missing and there is no default, so the column list and
            // the placeholder list stay the same length.
            if (metadata == null) return;
            if (!metadata.ContainsKey(key) && defValue == "") return;

            var value = metadata.ContainsKey(key) ? metadata[key].Value : defValue;

            // The "?" placeholder has no name, so each column, its placeholder and its parameter
            // must be appended together in the same order. Example: "a" and "?" become "a, claim"
            // and "?, ?".
            firstSql = firstSql + ", " + column;
            secondSql = secondSql + ", ?";

            IDbDataParameter param = cmd.CreateParameter();
            param.ParameterName = "@" + column;
            param.Value = value;
            cmd.Parameters.Add(param);
        }

        public static Dictionary<string, MetaType> MetaToDict(List<MetaType> metaList)
        {
            // ToDictionary throws on a null list and on two entries with the same Name.
            var metadata = metaList.ToDictionary(metaType => metaType.Name);
            ProcessMetadataName(metadata);
            return metadata;
        }
        
        /**
         * cannot return null;
         */
        public static string GetMetaParameter(Dictionary<string, MetaType> metadata, string key)
        {
            // Returns "" for a missing key; a null dictionary throws.
            if (metadata.ContainsKey(key)) return metadata[key].Value;
            return "";
        }

        private static void ProcessMetadataName(Dictionary<string, MetaType> metadata)
        {
            if (metadata.ContainsKey("customer_name"))
            {
                // Each double space becomes one space in a single pass, so three spaces still
                // leave an empty token. "John  Smith" gives first "John" and last "Smith"; a
                // single word sets only first_name.
                string[] tokens = metadata["customer_name"].Value.Replace("  ", " ").Split(' ');
                // Add throws if the list already held a "first_name" entry.
                metadata.Add("first_name", new MetaType { Value = tokens[0]});
                if (tokens.Length >= 2)
                {
                    metadata.Add("last_name", new MetaType { Value = tokens[tokens.Length - 1]});
                }
            }
        }
    }
}
