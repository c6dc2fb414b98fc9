using System;
using System.Globalization;

namespace Obrotro.Agent.Tools.AgentConfiguration.PInvoke
{
  /// <summary>
  /// Value defining a host address.
  /// </summary>
  public struct HostId :
    IComparable,
    IComparable<HostId>, 
    IEquatable<HostId>
  {
    /// <summary>
    /// The local host.
    /// </summary>
    public static readonly HostId Local = new HostId(0x80000001);

    /// <summary>
    /// The broadcast address, to all zones.
    /// </summary>
    public static readonly HostId Broadcast = new HostId(0x80000003);

    /// <summary>
    /// The broadcast address, restricted to the current zone.
    /// </summary>
    public static readonly HostId BroadcastZone = new HostId(0x80000004);

    /// <summary>
    /// The "best" host.
    /// </summary>
    public static readonly HostId Best = new HostId(0x80000006);

    /// <summary>
    /// The zone master for the current zone.
    /// </summary>
    public static readonly HostId ZoneMaster = new HostId(0x80000008);

    /// <summary>
    /// The unknown host.
    /// </summary>
    public static readonly HostId Unknown = new HostId(0);

    /// <summary>
    /// The underlying host address value.
    /// </summary>
    uint _value;

    /// <summary>
    /// Create a new instance of the <see cref="HostId" /> structure from the specified value.
    /// </summary>
    /// <param name="value">The address value.</param>
    [CLSCompliant(false)]
    public HostId(uint value)
    {
      // Any uint is accepted. A value is special only when it equals one of the constants above,
      // and default(HostId) equals Unknown.
      this._value = value;
    }

    /// <summary>
    /// The address value.
    /// </summary>
    [CLSCompliant(false)]
    public uint Value
    {
      get
      {
        return this._value;
      }

      // HostId is a struct, so this changes only the copy it is called on. Changing the value of
      // an instance already used as a dictionary or set key changes its hash and equality.
      set
      {
        this._value = value;
      }
    }

    /// <summary>
    /// Get an invariant <see cref="System.String" /> representing this object's value.
    /// </summary>
    /// <returns>An invariant <see cref="System.String"/> representing this object's value.</returns>
    public override string ToString()
    {
      return this._value.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Check whether an object is equal to this object.
    /// </summary>
    /// <param name="obj">The object to compare with.</param>
    /// <returns><c>true</c> if the value is equal; otherwise <c>false</c>.</returns>
    public override bool Equals(object obj)
    {
      // A null or boxed value of another type gives false instead of throwing.
      return obj is HostId && this._value.Equals(((HostId)obj)._value);
    }

    /// <summary>
    /// Get the hash code for this object.
    /// </summary>
    /// <returns>Hash code.</returns>
    public override int GetHashCode()
    {
      return this._value.GetHashCode();
    }

    /// <summary>
    /// Compare this instance to the given object.
    /// </summary>
    /// <param name="obj">An object to compare with.</param>
    /// <returns>A signed value which is negative if this instance is 
    /// less than <paramref name="obj"/> or zero if this instance is 
    /// equal to <paramref name="obj"/>.
    /// </returns>
    /// <remarks>
    /// Comparing with a <see langword="null" /> object or an object
    /// that’s not the same type of object will always return zero 
    /// rather than throwing an exception.
    /// </remarks>
    public int CompareTo(object obj)
    {
      if (obj is HostId)
      {
        // The comparison is unsigned, so Local (0x80000001) sorts above 0x7FFFFFFF, and Unknown
        // sorts lowest.
        return this._value.CompareTo(((HostId)obj)._value);
      }
      else
      {
        return 0;
      }
    }

    /// <summary>
    /// Compare this instance to the given instance.
    /// </summary>
    /// <param name="other">An instance to compare with.</param>
    /// <returns>A signed value which is negative if this instance is 
    /// less than <paramref name="other" /> or zero if this instance is 
    /// equal to <paramref name="other" />.
    /// </returns>
    public int CompareTo(HostId other)
    {
      return this._value.CompareTo(other._value);
    }

    /// <summary>
    /// Check whether this instance is equal to the given other 
    /// instance.
    /// </summary>
    /// <param name="other">Other instance to check for equality 
    /// with.</param>
    /// <returns><c>true</c> if the values are equal; otherwise <c>false</c>.</returns>
    public bool Equals(HostId other)
    {
      return this._value.Equals(other._value);
    }

    /// <summary>
    /// Check whether the given instances are equal.
    /// </summary>
    /// <param name="a">First instance to check for 
    /// equality.</param>
    /// <param name="b">Second instance to check for 
    /// equality.</param>
    /// <returns><c>true</c> if the values are equal; otherwise <c>false</c>.</returns>
    public static bool operator ==(HostId a, HostId b)
    {
      return a.Equals(b);
    }

    /// <summary>
    /// Check whether the given instances aren’t equal.
    /// </summary>
    /// <param name="a">First instance to check for 
    /// equality.</param>
    /// <param name="b">Second instance to check for 
    /// equality.</param>
    /// <returns><c>true</c> if the values aren’t equal; otherwise <c>false</c>.</returns>
    public static bool operator !=(HostId a, HostId b)
    {
      return !a.Equals(b);
    }

    /// <summary>
    /// Check whether the first instance is less than the second.
    /// </summary>
    /// <param name="a">First instance to check for 
    /// less than.</param>
    /// <param name="b">Second instance to check for 
    /// less than.</param>
    /// <returns><c>true</c> if the first is less; otherwise <c>false</c>.</returns>
    public static bool operator <(HostId a, HostId b)
    {
      return a._value < b._value;
    }

    /// <summary>
    /// Check whether the first instance is greater than the second.
    /// </summary>
    /// <param name="a">First instance to check for 
    /// greater than.</param>
    /// <param name="b">Second instance to check for 
    /// greater than.</param>
    /// <returns><c>true</c> if the first is greater; otherwise <c>false</c>.</returns>
    public static bool operator >(HostId a, HostId b)
    {
      // This is defined through < with the arguments swapped, so both operators follow the same
      // unsigned order.
      return b < a;
    }
  }
}
