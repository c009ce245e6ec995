namespace EvneNo.Console
{
    /// <summary>An item that keeps a password, read and written through PasswordHandler.</summary>
    public interface IElementWithPassword
    {
        string Password { get; set; }
    }
}
