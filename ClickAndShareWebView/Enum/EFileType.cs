/*
 * File kinds; StringEnumConverter makes Newtonsoft.Json write and read them by name, not number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ClickAndShareWebView.Enum;

[JsonConverter(typeof(StringEnumConverter))]
public enum EFileType
{
    Mesh = 0,
    CBCT = 1,
    Denture = 2,
    OtherDicom = 3,
    OtherNotDicom = 4,
    Waxup = 5,
}
