namespace NorbeMex.MessagePackFormatters
{
    /// <summary>
    /// A right's password.
    /// </summary>
    public class SymmetricPasswordRightKey
    {
        public byte[] Password { get; set; }
    }
}
