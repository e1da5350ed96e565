using System;

namespace Telvonex.Net.Discovery
{
    /// <summary>
    /// What identifies a discovered device whatever protocol found it: its serial number or MAC
    /// address, compared without regard to case.
    /// </summary>
    public class DiscoveryId : IEquatable<DiscoveryId>
    {
        public DiscoveryId(string id)
        {
            Id = id ?? throw new ArgumentNullException(nameof(id));
        }

        public string Id { get; private set; }

        public bool Equals(DiscoveryId other)
        {
            return other != null && string.Equals(Id, other.Id, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DiscoveryId);
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(Id);
        }

        public override string ToString()
        {
            return Id;
        }
    }
}
