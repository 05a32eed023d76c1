/*
 * Declares an empty class holding no state and only a parameterless constructor.
 */
namespace Telbevex.TrafficRouter.DesktopDAD
{
    public class ClientSpecificSpecials
    {
        public ClientSpecificSpecials()
        {
        }
    }
}
