// Replacement for the BestHTTP client: the kinds of credentials.
namespace BestHTTP.Authentication
{
    public enum AuthenticationTypes { Unknown }
}
