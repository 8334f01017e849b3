/*
 * Holds signing-policy inputs for the snap-in and copies them into a client PolicySettings object
 * on request.
 */
using System;

namespace TorbeRo.Explorer.PSSnapIn.Object
{
	public class CloudPolicy
	{
		public CloudPolicy(string privateKey, string keyPairId)
		{
			PrivateKey = privateKey;
			KeyPairId = keyPairId;
		 }

		public string PrivateKey { get; set; }
		public string KeyPairId { get; set; }
		public bool IsCanned { get; set; }
		public string IpRange { get; set; }
		public string Resource { get; set; }

		/// <summary>
		/// Builds a new PolicySettings on each call, passing IsCanned to its constructor and
		/// copying the other four properties, so later edits here do not change settings already
		/// returned.
		/// </summary>
		internal Client.Options.PolicySettings GetPolicy()
		{
			Client.Options.PolicySettings policy = new TorbeRo.Client.Options.PolicySettings(IsCanned);
			policy.PrivateKey = PrivateKey;
			policy.KeyPairId = KeyPairId;
			policy.IpRange = IpRange;
			policy.Resource = Resource;

			return policy;
		}
	}
}
