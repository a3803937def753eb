/*
 * Option enums for authorization response type and mode, and for the passwordless email request
 * type.
 */
namespace Origin.Client.Authentication.Models
{
    public enum AuthorizationResponseType
    {
        Code,
        Token,
        IdToken
    }
    public enum AuthorizationResponseMode
    {
        FormPost
    }

    public enum PasswordlessEmailRequestType
    {
        Link,
        Code
    }
}
