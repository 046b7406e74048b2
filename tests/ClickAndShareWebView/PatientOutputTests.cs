/*
 * Checks that PatientOutput copies the identity fields from PatientInput and maps sex to a gender
 * code case-sensitively: "male" gives "2", "female" gives "1", and "Male" falls through to "3".
 */
using ClickAndShareWebView.Model;
using Xunit;

namespace ClickAndShareWebView.Tests;

public class PatientOutputTests
{
    [Theory]
    [InlineData("male", "2")]
    [InlineData("female", "1")]
    [InlineData("Male", "3")]
    public void GenderFollowsTheInputSex(string sex, string gender)
    {
        var patient = new PatientOutput(new PatientInput { Id = "P-1", FirstName = "Ada", LastName = "Lovelace", Birthdate = "1815-12-10", Sex = sex });

        Assert.Equal(gender, patient.Gender);
        Assert.Equal(("P-1", "Ada", "Lovelace", "1815-12-10"), (patient.Id, patient.FirstName, patient.LastName, patient.Birthdate));
    }
}
