using Basic;
using MideDor;

namespace MideDor
{
}
