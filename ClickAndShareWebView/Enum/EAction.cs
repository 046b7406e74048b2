/*
 * Names the actions a message can carry, in two numbered groups.
 */
namespace ClickAndShareWebView.Enum;

public enum EAction
{
    Initials,
    IsMesh,
    SendMesh,
    OrderInfo,
    Ordering,
    ApplicationInfo,
    ReferralSharingInfo,
    ShareWithReferral,
    SharingCancelled,

    /// <summary>
    /// Numbering restarts here, so OrderError is 101, OrderClose 102 and ReturnToServicesPage 103.
    /// </summary>
    OrderOK = 100,
    OrderError,
    OrderClose,
    ReturnToServicesPage,
}
