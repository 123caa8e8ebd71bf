/*
 * Constants of the common tools. Several platform API interfaces import this class under the
 * alias LOG; none of them reads a member of it yet, so it holds none.
 */
namespace Intel.PVT.Common.CommonTools
{
    public static class Constants
    {
    }
}
