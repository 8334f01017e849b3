/*
 * Wraps a client-library file as a snap-in item; File casts the base Item back, so Item must hold
 * that file type.
 */
using System;

namespace TorbeRo.Explorer.PSSnapIn.Object
{
	public partial class CloudFile : CloudItem
	{
		internal TorbeRo.Client.IO.CloudFile File
		{
			get { return (TorbeRo.Client.IO.CloudFile)Item; }
		}

		internal CloudFile(TorbeRo.Client.IO.CloudFile file)
			: base(file)
		{
		}
	}
}
