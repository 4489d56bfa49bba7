namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// Response codes of the API envelope
    /// </summary>
    public enum Code
    {
        BadRequest = 400
    }
}
