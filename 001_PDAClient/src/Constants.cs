// bring the delegate here just here for ease of use...
namespace PDAClient
{
    /// <summary>
    /// Callback that receives a name.
    /// </summary>
    public delegate void subscription(string name);
}
