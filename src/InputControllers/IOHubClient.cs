/*
 * Base class holding an IIOHubClient handle, a list index and a controller code.
 */
using MacroscopSDK;

namespace InputControllers
{
    public class IOHubClient
    {
        public IIOHubClient Handle;

        public int ListItemIdx { get; set; }

        public int CodeConrtoller { get; set; }

        public IOHubClient()
        {
        }
    }
}
