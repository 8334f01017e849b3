/*
 * Represents a bucket as a folder object that adds no members of its own.
 */
using TorbeRo.Client.IO;

namespace TorbeRo.Explorer.PSSnapIn.Object
{
    public class CloudBucket : CloudFolder
    {
        internal CloudBucket(ICloudClientFolder folder) : base(folder)
        {
        }
    }
}
