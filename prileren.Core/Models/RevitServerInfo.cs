/*
 * Pairs a server's display Name with its Host; ToString returns Name.
 */
namespace prileren.Core.Models
{
    public class RevitServerInfo
    {
        public string Name { get; set; }
        public string Host { get; set; }

        public override string ToString() => Name;
    }
}
