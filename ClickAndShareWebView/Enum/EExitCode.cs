/*
 * Exit codes for shutdown; cancelling the runtime install exits with OperationCancelled.
 */
namespace ClickAndShareWebView.Enum;

public enum EExitCode
{
    Ok = 0,
    InvalidParameter,
    FileLoadingFail,
    NoInternetConnection,
    OperationCancelled,
    ExitClicked,
}
