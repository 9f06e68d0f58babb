// Stand-in for the product's CA.Core library: the product types.
namespace CA.Core
{
    public enum AxisProductType
    {
        ServerApplication,

        /// <summary>
        /// The server.
        /// </summary>
        DSRA,

        /// <summary>
        /// The client.
        /// </summary>
        AC
    }
}
