/*
 * Defines the status codes returned by the web requests, numbered in order from Success = 0 to
 * BadNuanceKey = 6.
 */
namespace SSEWebCommon
{
    public class Constants
    {
        public Constants()
        {

        }

        public enum RensposeCode
        {
            Success = 0,
            InvalidRequest,
            UserAlreadyExists,
            UnexpectedError,
            FailedToConnect,
            InvalidLoginInfo,
            BadNuanceKey
        }
    }
}
