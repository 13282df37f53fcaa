/*
 * Holds three short fields; jsonLen starts at -1 rather than 0.
 */
namespace PDAClient
{
    public class clsJsonElement
    {
        public short jsonBufnum;
        public short jsonStart;
        public short jsonLen = -1;
    }
}
