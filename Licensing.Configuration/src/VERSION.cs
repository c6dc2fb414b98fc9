/*
 * A plain value type holding four integer version parts: major, minor, sub-minor and build.
 */
namespace Licensing.Configuration
{
    struct VERSION
    {
        public int Major;
        public int Minor;
        public int SubMinor;
        public int build;
    };
}
