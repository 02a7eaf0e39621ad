/*
 * Enums for a file transfer's direction, serve approval answer, lifecycle state and rejection
 * reason; their underlying values follow declaration order.
 */
namespace CyriNix.Core.FileTransfer;

public enum FileTransferDirection { Outgoing, Incoming, }
public enum ServeApprovalDecision { Allow, AlwaysAllow, Deny, }
public enum FileTransferState { Offered, AwaitingApproval, Accepted, Transferring, Verifying, Completed, Rejected, Canceled, Failed }
public enum FileRejectReason { Denied, NotFound, TooLarge, NoSpace, PathDenied, NotTrusted, Busy }

