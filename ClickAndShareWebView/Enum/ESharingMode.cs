/*
 * Two sharing modes, Services or Referral, used by input and payloads.
 */
namespace ClickAndShareWebView.Enum;

public enum ESharingMode
{
    Services,
    Referral,
}
