namespace Client.BalanceServices
{
    /// <summary>
    /// Result of the last match's validation.
    /// </summary>
    public enum MatchValidationStatus
    {
        Success,
        Failed,
    }
}
