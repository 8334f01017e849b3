/*
 * Wraps a client file as a pipeline object, with its display properties inherited from CloudItem.
 */
using TorbeRo.Client.IO;
using TorbeRo.Client.Security;

namespace TorbeRo.Explorer.PSSnapIn.Object
{
    public partial class CloudFile : CloudItem
    {
        internal CloudFile(ICloudClientFile file) : base(file)
        {
        }
    }
}
