/*
 * Enums for an MFA approval's status and for a decision, which has a None member besides Approved
 * and Denied.
 */
namespace Origin.Client.Contracts
{
    public enum MfaApprovalStatus
    {
        Pending,
        Approved,
        Denied,
        Expired,
        Cancelled
    }

    public enum MfaApprovalDecision
    {
        None,
        Approved,
        Denied
    }
}
