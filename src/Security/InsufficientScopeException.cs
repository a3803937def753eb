namespace Origin.Client.Security;

/// <summary>
/// Thrown when the current <see cref="TenantContext.Scope"/> is lower privilege than what an operation requires.
///
/// <para>Callers can catch this and elevate scope (with authorization checks) via
/// <see cref="TenantContext.SetScope"/> before retrying.</para>
///
/// <example>
/// try
/// {
///     await tenants.CreateAsync(request);
/// }
/// catch (InsufficientScopeException ex)
/// {
///     // Elevate: only if the caller is authorized to be a PlatformOperator
///     context.SetScope(TenantScope.PlatformOperator);
///     await tenants.CreateAsync(request);
/// }
/// </example>
/// </summary>
public sealed class InsufficientScopeException : Exception
{
    /// <summary>The scope the caller is currently operating at.</summary>
    public TenantScope CurrentScope { get; }

    /// <summary>The minimum (lowest privilege value) scope required for the requested operation.</summary>
    public TenantScope RequiredScope { get; }

    /// <summary>The operation name the check was made for, e.g. "tenants.create".</summary>
    public string Operation { get; }

    /// <summary>
    /// Both constructors build the message from the same three values that they also expose as
    /// properties, so the text and the properties always agree.
    /// </summary>
    public InsufficientScopeException(string operation, TenantScope currentScope, TenantScope requiredScope)
        : base(BuildMessage(operation, currentScope, requiredScope))
    {
        Operation = operation;
        CurrentScope = currentScope;
        RequiredScope = requiredScope;
    }

    public InsufficientScopeException(string operation, TenantScope currentScope, TenantScope requiredScope, Exception innerException)
        : base(BuildMessage(operation, currentScope, requiredScope), innerException)
    {
        Operation = operation;
        CurrentScope = currentScope;
        RequiredScope = requiredScope;
    }

    /// <summary>
    /// The message names the enum members through their ToString values, so renaming a TenantScope
    /// member changes this text.
    /// </summary>
    private static string BuildMessage(string operation, TenantScope current, TenantScope required) =>
        $"Operation '{operation}' requires scope '{required}' but the current scope is '{current}'. " +
        $"Elevate the scope via TenantContext.SetScope or use a different SDK entry point.";
}
