using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Telbevex.Base.CompositeObjects;

namespace Telbevex.Base.DataResults.SpreadsheetQuery
{
    /// <summary>
    /// The Parameter posted to back-end by a final results query.
    /// Before a Parameter posted to back-end LoadFinalResults, the qabs (QueryAttributeBases)
    /// must be populated. Before it can be deserialised by the front-end, the qabs_strings must be populated.
    /// tempTableRef is what makes this refer to a particular temp table on the server.
    /// </summary>
    public class FinalResultsParameter : BasePayload
    {
        [JsonIgnore]
        public List<QueryAttributeBase> qabs { get; set; }       //This can be JSON serialised into qabs_strings

        public List<string> qabs_strings { get; set; }

        //once we've built the temptable, we know its ref
        public string tempTableRef { get; set; }


        /// <summary>
        /// qabs is ignored by the serializer, so it is flattened into qabs_strings first; when qabs
        /// is null, whatever qabs_strings already holds is written as it is.
        /// </summary>
        public string SerializeToJson()
        {
            if (qabs != null)
            {
                // A fresh list each call, so serialising twice never doubles the entries.
                qabs_strings = [];

                foreach (QueryAttributeBase qab in qabs)
                {
                    qabs_strings.Add(qab.Serialise());
                }
            }


            var serializer = new JsonSerializer();

            // Null members are left out of this JSON, unlike SerializeToPath, which writes them as
            // null.
            serializer.NullValueHandling = NullValueHandling.Ignore;

            var sb = new StringBuilder();
            using (var writer = new JsonTextWriter(new StringWriter(sb)))
            {
                serializer.Serialize(writer, this);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes the properties as they stand: qabs is not flattened here, so qabs_strings must
        /// already be filled.
        /// </summary>
        public void SerializeToPath(string path)
        {
            var serializer = new JsonSerializer();
            using (StreamWriter sw = new StreamWriter(path))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                serializer.Serialize(writer, this);
            }
        }

        public static FinalResultsParameter DeserializeFromPath(string path)
        {
            var serializer = new JsonSerializer();
            using (StreamReader sr = new StreamReader(path))
            using (JsonReader reader = new JsonTextReader(sr))
            {
                // The result carries only qabs_strings; qabs stays null until the strings are
                // turned back into attributes.
                return serializer.Deserialize<FinalResultsParameter>(reader);
            }
        }

        public static FinalResultsParameter DeserializeFromJson(string json)
        {
            FinalResultsParameter fap = JsonConvert.DeserializeObject<FinalResultsParameter>(json);

            if (fap.qabs_strings != null)
            {
                fap.qabs = new();

                // Deserialise reads the type from each string, so one None instance serves as the
                // reader for every entry.
                QueryAttributeBasic qab_Serialiser = new(QueryColumn.ColTypes.None);
                foreach (string qabString in fap.qabs_strings)
                {
                    QueryAttributeBase qab = qab_Serialiser.Deserialise(qabString);
                    // Entries that do not parse are dropped, so qabs can come back shorter than
                    // qabs_strings.
                    if (qab != null) fap.qabs.Add(qab);
                }
            }

            return fap;
        }




    }
}
