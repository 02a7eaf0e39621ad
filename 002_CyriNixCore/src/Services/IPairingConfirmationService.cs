namespace CyriNix.Core.Services;

public interface IPairingConfirmationService
{
    /// <summary>
    /// Returns true if the user confirms that the displayed pairing code matches
    /// what the other device sent. Caller treats true as accepted and false as rejected.
    /// </summary>
    Task<bool> RequestConfirmationAsync(PairingConfirmationRequest request, CancellationToken ct);
}
