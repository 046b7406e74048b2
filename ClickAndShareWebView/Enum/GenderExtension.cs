/*
 * Maps the input file's sex text to a code: "male" gives "2", "female" gives "1", and anything
 * else, including null, gives "3".
 */
namespace ClickAndShareWebView.Enum
{
    public static class GenderExtension
    {
        public static string ConvertGenderFromInputFileSex(string sex) => sex switch
            {
                "male" => "2",
                "female" => "1",
                _ => "3",
            };
    }
}
