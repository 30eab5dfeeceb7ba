using Basic;
using System.Security.Cryptography;
using System.Timers;

namespace MideDor
{
}
