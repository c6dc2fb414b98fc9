/*
 * Represents a version packed into one uint: major in the top 8 bits, minor in the next 8 and
 * build in the low 16. Comparisons and Equals work on the packed number, so major outranks minor
 * and minor outranks build. FromString parses dotted text into that form and throws
 * ArgumentException on empty or non-numeric input.
 */
using System;

namespace Obrotro.Agent.Tools.AgentConfiguration.Utils
{
    public class MsiVersion
    {
        #region Private Fields

        private uint _version;

        #endregion

        #region Constructors

        /// <summary>
        /// Private, so instances come only from the static factories.
        /// </summary>
        private MsiVersion()
        {
        }

        #endregion

        #region Public Static Properties

        /// <summary>
        /// Each read builds a new instance. == is not overloaded and so compares references; Equals
        /// and the ordering operators compare values.
        /// </summary>
        public static MsiVersion Min
        {
            get { return MsiVersion.FromUInt32(0); }
        }

        /// <summary>
        /// Packed value uint.MaxValue, which reads back as 255.255.65535.
        /// </summary>
        public static MsiVersion Max
        {
            get { return MsiVersion.FromUInt32(uint.MaxValue); }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Components wider than their field are truncated by the masks, not rejected. Example: (5,
        /// 2, 1234) packs to 0x050204D2, and a major of 300 is stored as 44.
        /// </summary>
        public static MsiVersion FromComponents(uint major, uint minor, uint build)
        {
            return MsiVersion.FromUInt32(((major & 0xffu) << 24) | ((minor & 0xffu) << 16) | (build & 0xffffu));
        }

        public static MsiVersion FromUInt32(uint version)
        {
            return new MsiVersion() { _version = version };
        }

        public static MsiVersion FromString(string version)
        {
            if (string.IsNullOrEmpty(version))
            {
                throw new ArgumentException(Obrotro.Agent.Tools.AgentConfiguration.Exceptions.ExceptionStrings.MsiVersion_FromStringNull, "version");
            }

            uint major, minor, build;

            var tokens = version.Split('.');    // split it into tokens

            if (tokens.Length < 1)              // must have at least 1
            {
                throw new ArgumentException(Obrotro.Agent.Tools.AgentConfiguration.Exceptions.ExceptionStrings.MsiVersion_FromStringInvalid, "version");
            }

            bool parsed = true;

            switch (tokens.Length)
            {
                case 1:     // just major
                    parsed &= uint.TryParse(tokens[0], out major);
                    minor = 0;
                    build = 0;
                    break;

                case 2:     // major & minor 
                    parsed &= uint.TryParse(tokens[0], out major);
                    parsed &= uint.TryParse(tokens[1], out minor);
                    build = 0;
                    break;

                default:    // major, minor & build
                    parsed &= uint.TryParse(tokens[0], out major);
                    parsed &= uint.TryParse(tokens[1], out minor);
                    parsed &= uint.TryParse(tokens[2], out build);
                    break;
            }

            // Parsing can succeed beyond the field width, as with "256.0.0", and FromComponents
            // then masks the value, here to 0.0.0.
            if (parsed)   // did we manage to parse everything?
            {
                return MsiVersion.FromComponents(major, minor, build);
            }
            else
            {
                throw new ArgumentException(Obrotro.Agent.Tools.AgentConfiguration.Exceptions.ExceptionStrings.MsiVersion_FromStringForm, "version");
            }
        }

        public uint Major
        {
            get { return (_version >> 24) & 0xffu; }
        }

        public uint Minor
        {
            get { return (_version >> 16) & 0xffu; }
        }

        public uint Build
        {
            get { return (_version & 0xffffu); }
        }

        public UInt32 ToUInt32()
        {
            return _version;
        }

        /// <summary>
        /// Produces dotted text that FromString reads back to the same packed value.
        /// </summary>
        public override string ToString()
        {
            return Major.ToString() + "." + Minor.ToString() + "." + Build.ToString();
        }

        /// <summary>
        /// Compares the packed uints. For example, 1.10.0 (0x010A0000) is greater than 1.9.999
        /// (0x010903E7).
        /// </summary>
        public static bool operator >(MsiVersion left, MsiVersion right)
        {
            return left.ToUInt32() > right.ToUInt32();
        }

        public static bool operator >=(MsiVersion left, MsiVersion right)
        {
            return left.ToUInt32() >= right.ToUInt32();
        }

        public static bool operator <(MsiVersion left, MsiVersion right)
        {
            return left.ToUInt32() < right.ToUInt32();
        }

        public static bool operator <=(MsiVersion left, MsiVersion right)
        {
            return left.ToUInt32() <= right.ToUInt32();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Casts the packed value, so equal versions hash equally. Versions with a major of 128 or
        /// more give negative hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return (int)_version;
        }

        /// <summary>
        /// Compares the packed numbers; null or an object that is not an MsiVersion gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as MsiVersion;

            if (null == other)
            {
                return false;
            }

            return _version == other._version;
        }

        #endregion
    }
}
