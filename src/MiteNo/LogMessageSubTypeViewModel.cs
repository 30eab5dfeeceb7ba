/*
 * Pairs one log message subtype record with a flag for whether it is selected.
 */
namespace MiteNo
{
    using CalraTec;

    internal class LogMessageSubTypeViewModel
    {
        public LogMessageSubtypeSlimInfo Info { get; set; }

        public bool IsSelected { get; set; }
    }
}
