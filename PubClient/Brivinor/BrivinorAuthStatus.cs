/*
 * Lists the states of sign-in, discovery, and choosing and pairing a clinic.
 */
namespace PubClient.Brivinor
{
    public enum BrivinorAuthStatus
    {
        Authenticating,
        Discovering,
        LoadingClinics,
        SelectClinic,
        ConfirmClinic,
        PairingClinic,
    }
}
