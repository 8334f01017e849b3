// Stand-in: PowerShell 7 has no snap-ins and no System.Management.Automation.PSSnapIn class. This plain
// abstract class only lets CloudClientSnapIn compile; under PowerShell 7 the module manifest
// TorbeRo.Explorer.PSSnapIn.psd1 does what the snap-in registration did.
namespace System.Management.Automation
{
	public abstract class PSSnapIn
	{
		public abstract string Name { get; }
		public abstract string Vendor { get; }
		public abstract string Description { get; }
		public abstract string VendorResource { get; }
		public abstract string DescriptionResource { get; }
		public abstract string[] Formats { get; }
	}
}
