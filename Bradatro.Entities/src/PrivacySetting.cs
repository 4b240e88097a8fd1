namespace Bradatro.Entities
{
    /// <summary>
    /// Album privacy; the name is what the service sends and receives.
    /// </summary>
    public enum PrivacySetting
    {
        Default,
        Public,
        Private,
        Protected,
        Password,
        PasswordProtected,
        ProtectedWithPassword,
        ProtectedWithoutPassword
    }
}
