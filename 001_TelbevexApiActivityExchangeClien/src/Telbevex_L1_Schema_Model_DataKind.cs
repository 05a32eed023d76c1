namespace Telbevex.Api.ActivityExchange.Client.Generated
{
    using System = global::System;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.7.1.0 (NJsonSchema v11.6.1.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum Telbevex_L1_Schema_Model_DataKind
    {
        None = 0,

        String = 1,

        Date = 2,

        Numeric = 3,

        Boolean = 4,

        Hyperlink = 5,

        Currency = 6,

        PickList = 7,

        Barcode = 9,

        GeoCoords = 10,

        SectionHeader = 11,

        Time = 12,

        TextBlock = 13,

        ImageBlock = 14,

        AttachmentBlock = 15,

        HyperlinkBlock = 16,

        SimGroupAttribute = 17,

        SetHeader = 18,

        text = String,
    }
}
