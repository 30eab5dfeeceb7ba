// The types MiteNo's ConfigService.cs names from the integration's configuration libraries (written nowhere else;
// no member of them is read): the configuration it holds and the access areas (levels) beside the employees.
namespace BeltaNoConfiguration
{
    public class ConfigInfo
    {
    }
}

namespace BeltaNoLib.Common
{
}

namespace MiteNo.lib
{
    public class Level
    {
    }
}
