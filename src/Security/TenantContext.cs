namespace Origin.Client.Security;

/// <summary>
/// SDK-global holder for the caller's current tenant scope.
///
/// <para>Designed to be injected as a singleton. Changes to the scope can be observed via
/// <see cref="ScopeChanged"/>.</para>
///
/// <para><strong>Thread safety:</strong> setting the scope is not locked.</para>
/// </summary>
public sealed class TenantContext
{
    /// <summary>Gets the caller's current scope.</summary>
    public TenantScope Scope { get; private set; } = TenantScope.TenantUser;

    /// <summary>
    /// Gets the current tenant ID.
    /// Null for <see cref="TenantScope.PlatformOperator"/>.
    /// </summary>
    public string? TenantId { get; private set; }

    /// <summary>
    /// Raised when <see cref="Scope"/> is changed via <see cref="SetScope"/>.
    /// </summary>
    public event EventHandler<TenantScopeChangedEventArgs>? ScopeChanged;

    /// <summary>
    /// Sets the scope. Raises <see cref="ScopeChanged"/>.
    /// </summary>
    /// <param name="scope">The new scope.</param>
    /// <param name="tenantId">
    /// The tenant ID. Required when scope is not <see cref="TenantScope.PlatformOperator"/>.
    /// Pass null for platform operator scope.
    /// </param>
    /// <exception cref="ArgumentException">
    /// Thrown if the scope requires a tenant ID and none is provided, or if a tenant ID is given for platform operator scope.
    /// </exception>
    public void SetScope(TenantScope scope, string? tenantId = null)
    {
        // Non-platform scopes must carry a tenant ID, and empty counts as missing here.
        if (scope != TenantScope.PlatformOperator && string.IsNullOrEmpty(tenantId))
            throw new ArgumentException($"TenantId is required when scope is {scope}.", nameof(tenantId));

        // Platform scope rejects any non-null tenant ID, including an empty string.
        if (scope == TenantScope.PlatformOperator && tenantId != null)
            throw new ArgumentException("TenantId must be null when scope is PlatformOperator.", nameof(tenantId));

        // The previous values are captured before assignment so the event can report both the old
        // and new state.
        var previousScope = Scope;
        var previousTenantId = TenantId;

        Scope = scope;
        TenantId = tenantId;

        // The handlers run synchronously on the calling thread after the new values are already
        // visible. Because nothing is locked, concurrent calls can interleave.
        ScopeChanged?.Invoke(this, new TenantScopeChangedEventArgs(previousScope, previousTenantId, scope, tenantId));
    }

    /// <summary>
    /// Returns true if the current scope is at least as privileged as <paramref name="required"/>.
    /// </summary>
    public bool HasAtLeast(TenantScope required) => Scope <= required;
}

/// <summary>Event args raised when <see cref="TenantContext.Scope"/> changes.</summary>
public sealed class TenantScopeChangedEventArgs : EventArgs
{
    public TenantScope PreviousScope { get; }
    public string? PreviousTenantId { get; }
    public TenantScope NewScope { get; }
    public string? NewTenantId { get; }

    public TenantScopeChangedEventArgs(
        TenantScope previousScope,
        string? previousTenantId,
        TenantScope newScope,
        string? newTenantId)
    {
        PreviousScope = previousScope;
        PreviousTenantId = previousTenantId;
        NewScope = newScope;
        NewTenantId = newTenantId;
    }
}
