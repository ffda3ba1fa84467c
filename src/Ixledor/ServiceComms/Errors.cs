namespace Ixledor.ServiceComms
{
    /// <summary>
    /// An error shown to the user: its text and its code, which is shown in hex.
    /// </summary>
    public class Errors
    {
        public string errorText;
        public uint errorCode;
    }
}
