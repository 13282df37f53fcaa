/*
 * Names the two transfer directions: fetching or sending.
 */
namespace TortaVio
{
    public enum xferType
    {
        Fetch,
        Send
    }
}
