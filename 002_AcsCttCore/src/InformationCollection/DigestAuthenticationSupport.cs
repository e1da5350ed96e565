/*
 * A yes, no or unknown answer about digest authentication support.
 */
namespace AcsCtt.Core.InformationCollection
{
    public enum DigestAuthenticationSupport
    {
        Yes,
        No,
        Unknown
    }
}
