using System;

namespace Telvonex.Onvif
{
    /// <summary>
    /// The token a device gives one of its entities (profile, configuration, source, relay...).
    /// Ids are equal when they are of the same kind and hold the same token.
    /// </summary>
    public abstract class OnvifEntityId : IEquatable<OnvifEntityId>
    {
        protected OnvifEntityId(string token)
        {
            Token = token;
        }

        public string Token { get; }

        public static bool operator ==(OnvifEntityId left, OnvifEntityId right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(OnvifEntityId left, OnvifEntityId right)
        {
            return !(left == right);
        }

        public bool Equals(OnvifEntityId other)
        {
            return !ReferenceEquals(other, null) && other.GetType() == GetType() && string.Equals(Token, other.Token, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as OnvifEntityId);
        }

        public override int GetHashCode()
        {
            return Token?.GetHashCode() ?? 0;
        }
    }
}
