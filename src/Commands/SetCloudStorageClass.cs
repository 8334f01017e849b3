using System;
using System.Management.Automation;
using TorbeRo.Client;
using TorbeRo.Client.Command;
using TorbeRo.Client.Commands;
using TorbeRo.Client.Operations;
using TorbeRo.Explorer.PSSnapIn.Commands.Base;
using TorbeRo.Explorer.PSSnapIn.Object;
using TorbeRo.Explorer.PSSnapIn.Object.Glacier;
using TorbeRo.S3Client.Commands;
using TorbeRo.S3Client.S3;

namespace TorbeRo.Explorer.PSSnapIn.Commands
{
	/// <summary>
	///     <para type="synopsis">Set cloud item storage class.</para>
	///     <para type="description">The Set-CloudStorageClass set a cloud items to a new storage class.</para>
	///     <para type="link">Copy-CloudItem</para>
	/// </summary>
	/// <example>
	///   <para> Obsolete: Use Set-CloudItemStorageClass instead.</para>
	///   <para>Example 1: Set storage class for a given file using TordaFen session.</para>
	///   <para></para>
    /// <code>PS C:\&gt; $connection = New-Object PSObject -Property @{Key="Your Key";Secret="Your Secret"}</code>
	///   <para>This command instantiates TordaFen session using user defined connection information.</para>
	///   <para></para>	
    /// <code>PS C:\&gt; $bucket = Get-CloudBucket -Session $session | Select-Object -First 1</code>
	///   <para>This command gets a list of buckets associated with our connection and gets the first one.</para>
	///   <para></para>
    /// <code>PS C:\&gt; $file = $bucket | Get-CloudChildItem -Filter ".*somefile.zip" </code>
	///   <para>This command gets a list of items inside the given bucket and matching the given filter.</para>
	///   <para></para>
    /// <code>PS C:\&gt; Set-CloudStorageClass -Item $file -StorageClass Standard_IA </code>
	///   <para>This command sets the storage class of a file to Standard_IA storage class.</para>
    ///   <para></para>
    ///	</example>
    /// <example>
    ///   <para>Example 2: Set storage class (infrequent access) for a given folder using cds session.</para>
	///   <para></para>
    /// <code>PS C:\&gt; $bucket | Get-CloudObjectConnection | Set-CloudStorageClass -Filter ".*somefolder/.*jpg" -StorageClass Standard_IA</code>
	///   <para>This command sets the storage class of the files in the folder named "somefolder"
	///   to Standard_IA storage class using TordaFen session resulting from processing of a input cds.</para>
	///   <para></para>
    /// </example>
    /// 
    /// <example>
    ///   <para>Example 3: Set storage class (reduced redundancy) for a given file using cds session.</para>
	///   <para></para>
    /// <code>PS C:\&gt; $file | Set-CloudStorageClass -StorageClass rrs</code>
	///   <para>This command sets the storage class of the file to reduced redundancy storage class using TordaFen session
	///   resulting from processing of a input file.</para>
	///   <para></para>
    /// </example>
    ///	  
    /// <example>
    /// <para>
    ///   Example 3.2 Set storage class (rrs) for a files uploaded via client-side encryption with a key(customer-provided encryption key).
    /// </para>
	/// <para></para>
    /// <code>PS C:\&gt; $srcSseKey = Get-Content -Path path\myfilekey.pem</code>
	/// <para>Get a key to decrypt source file(object).</para>
	/// <para></para>
    /// <code>PS C:\&gt; $bucket | Get-CloudObjectConnection | Set-CloudStorageClass -Filter ".*somefolder/.*jpg" -StorageClass rrs -SrcSseKey $srcSseKey</code>
	/// <para>This command sets the storage class of the files in the folder named "somefolder" to reduced redundancy storage class using TordaFen session resulting
	///   from processing of a input cops.</para>
	///   <para></para>
    /// </example>
	[Obsolete("This Cmdlet is obsolete. Use Set-CloudItemStorageClass instead.")]
    [Cmdlet(VerbsCommon.Set, "CloudStorageClass")]	
	public class SetCloudStorageClass : SetCloudItemStorageClass
    {
    }
}
