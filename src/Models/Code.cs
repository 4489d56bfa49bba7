namespace Go.Wallet.Api.Models
{
    /// <summary>
    /// Response codes of the API envelope
    /// </summary>
    public enum Code
    {
        OK = 200,
        BadRequest = 400,
        Unauthorized = 401,
        NotFound = 404,
        InternalServerError = 500
    }
}
