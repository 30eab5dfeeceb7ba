/*
 * Discovery priority values: 0 for one model series, 1 for the other.
 */
namespace MideDor.DevCon.Beward.Models.BD_Series.Discovery
{
    public enum Beward_BD_Priority
    {
       BD_0 = 0,
       BDR_1 = 1
    }
}
