namespace Telbevex.Base.Objects.Dad
{
    /// <summary>
    /// One row written to the world database's import table: the tag, layer and hierarchies to
    /// match or create, and up to 100 attribute columns joined with Delim1 as "id:N", value pairs.
    /// </summary>
    public class ExportToApiRow
    {
        public int proj_id { get; set; }
        public int teamTelbevex_id { get; set; }
        public int untrusted_user_id { get; set; }
        public int columns_for_insert { get; set; }
        public int external_to_dad_id { get; set; }
        public string column_values { get; set; }
        public string layerName { get; set; }
        public string locationHierarchy { get; set; }
        public string typeHierarchy { get; set; }
        public string tagName { get; set; }
        public string match_type { get; set; }
        public string match_value { get; set; }
    }
}
