/*
 * Shared enums for app type, deployment mode and config status, plus interfaces describing client
 * credentials and a signing key.
 */
using System.Text.Json.Serialization;

namespace Origin.Client.Contracts
{
    // Auth and General Contracts
    public enum AppType
    {
        OriginFrontline,
        TenantCustom
    }

    public enum DeploymentMode
    {
        SharedOriginApp,
        CustomTenantApp
    }

    public enum ConfigStatus
    {
        Draft,
        Active,
        Disabled,
        Error
    }
    public interface IClientAuthentication
    {
        string ClientId { get; set; }
        
        string? ClientSecret { get; set; }
        
        ISecurityKey? ClientAssertionSecurityKey { get; set; }
        
        string? ClientAssertionSecurityKeyAlgorithm { get; set; }
    }
    
    public interface ISecurityKey
    {
        int KeySize { get; }

        string KeyAlgorithm { get; }

        bool IsAsymmetric { get; }

        /// <summary>
        /// Takes the data and an algorithm name as a string and returns bytes; nothing in the
        /// signature ties that name to KeyAlgorithm.
        /// </summary>
        byte[] SignData(byte[] data, string algorithm);
    }
}
