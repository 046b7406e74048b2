/*
 * Lists the states of checking for, updating and installing a runtime.
 */
namespace PubClient.Controls
{
    public enum RuntimeStatus
    {
        Checking,
        NotInstalled,
        OutOfDate,
        Installing,
        Installed,
    }
}
