/*
 * Checks that a launch-argument JSON file, which mixes snake_case and camelCase keys, deserializes
 * into InputArgFile through Newtonsoft.Json, and that leaving out a required part makes
 * deserialization throw. Both tests share one fixture string, and the failure test cuts pieces out
 * of it with exact text replacements.
 */
using ClickAndShareWebView.Enum;
using ClickAndShareWebView.Model;
using Newtonsoft.Json;
using System.Linq;
using Xunit;

namespace ClickAndShareWebView.Tests;

public class InputArgFileTests
{
    /// <summary>
    /// The Replace calls in MissingLanguageOrFiles_Throws must match this text exactly, including
    /// its spacing and escaped backslashes, so a change in layout here makes those removals do
    /// nothing.
    /// </summary>
    private const string Input = """
        {
          "datacollector_host": "localhost",
          "datacollector_port": "5090",
          "language": "fr-FR",
          "software_name": "Imaging",
          "license_key": "LICENSE-1",
          "sharing_mode": 1,
          "patient": { "id": "P-1", "first_name": "Ada", "last_name": "Lovelace", "birthdate": "1815-12-10", "sex": "female" },
          "case_metadata": { "caseType": "crown" },
          "data": [
            { "metadata": { "type": "Mesh", "fileName": "jaw.stl", "fileSize": "1024", "case_date": "2026-01-02" }, "files": [ "C:\\cases\\jaw.stl" ] },
            { "metadata": { "type": "CBCT", "fileName": "scan", "fileSize": "2048", "number": "300", "deleteOnFinish": true }, "files": [ "C:\\cases\\a.dcm", "C:\\cases\\b.dcm" ] }
          ]
        }
        """;

    [Fact]
    public void ReadsGroupsPatientSharingModeAndCaseMetadata()
    {
        var input = JsonConvert.DeserializeObject<InputArgFile>(Input)!;

        Assert.Equal("fr-FR", input.Language);
        // The fixture's numeric sharing_mode of 1 is expected to read as ESharingMode.Referral.
        Assert.Equal(ESharingMode.Referral, input.SharingMode);
        Assert.Equal("5090", input.DatacollectorPort);
        Assert.Equal("LICENSE-1", input.LicenseKey);
        Assert.Equal("crown", (string?)input.CaseMetadata["caseType"]);
        Assert.Equal(("P-1", "Ada", "Lovelace", "female"), (input.Patient.Id, input.Patient.FirstName, input.Patient.LastName, input.Patient.Sex));
        // The type strings "Mesh" and "CBCT" must read as EFileType values, in the order the
        // groups appear.
        Assert.Equal(new EFileType?[] { EFileType.Mesh, EFileType.CBCT }, input.Data.Select(group => group.Metadata.Type));
        // Serializing the metadata again must write the file type as the string "CBCT", not as its
        // enum number.
        Assert.Contains("\"type\":\"CBCT\"", JsonConvert.SerializeObject(input.Data[1].Metadata));
        Assert.Equal("2026-01-02", input.Data[0].Metadata.CaseDate);
        Assert.Equal("300", input.Data[1].Metadata.Number);
        Assert.True(input.Data[1].Metadata.DeleteOnFinish);
        Assert.Equal(2, input.Data[1].Files.Length);
    }

    [Fact]
    public void MissingLanguageOrFiles_Throws()
    {
        Assert.Throws<JsonSerializationException>(() =>
            JsonConvert.DeserializeObject<InputArgFile>(Input.Replace("\"language\": \"fr-FR\",", "")));
        // In C# source "\\\\" is two backslashes, which matches the escaped backslash in the
        // fixture's JSON, so only the first group's files array is removed.
        Assert.Throws<JsonSerializationException>(() =>
            JsonConvert.DeserializeObject<InputArgFile>(Input.Replace(", \"files\": [ \"C:\\\\cases\\\\jaw.stl\" ]", "")));
    }
}
