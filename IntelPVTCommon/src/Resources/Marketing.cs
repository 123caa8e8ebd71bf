/*
 * The class of the Marketing resources (Marketing.resx beside this file, embedded as
 * Intel.PVT.Common.Resources.Marketing). The conformance tests locate the resources' assembly
 * through typeof(Marketing) and read the keys with their own ResourceManager.
 */
namespace Intel.PVT.Common.Resources
{
    public class Marketing
    {
    }
}
