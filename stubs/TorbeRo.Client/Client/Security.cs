// Stand-in for the maker's client library permissions (see README.md): an item's access list, kept by S3.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.S3Client.S3;

namespace TorbeRo.Client.Security
{
	public class CloudPrincipal
	{
		public CloudPrincipal(string name, string id, bool isGroup)
		{
			Name = name;
			Id = id;
			IsGroup = isGroup;
		}

		// The display name, e-mail or group URI.
		public string Name { get; private set; }
		// The canonical id of a user, when known.
		public string Id { get; private set; }
		public bool IsGroup { get; private set; }
	}

	public class AmazonCustomerByEmail : CloudPrincipal
	{
		public AmazonCustomerByEmail(string email)
			: base(email, null, false)
		{
		}
	}

	public class CloudClientACE
	{
		public CloudClientACE(CloudPrincipal principal)
		{
			Principal = principal;
		}

		public CloudPrincipal Principal { get; private set; }

		public string UserName
		{
			get { return Principal.Name; }
		}

		public bool FullControl { get; set; }
		public bool Read { get; set; }
		public bool ReadACP { get; set; }
		public bool Write { get; set; }
		public bool WriteACP { get; set; }
	}

	// An item's access list; Save writes it back to where it came from.
	public class CloudClientACL : IEnumerable<CloudClientACE>
	{
		private readonly List<CloudClientACE> m_aces;
		private readonly Action<CloudClientACL> m_save;

		public CloudClientACL(IEnumerable<CloudClientACE> aces, Action<CloudClientACL> save)
		{
			m_aces = aces.ToList();
			m_save = save;
		}

		public CloudClientACE AddPrincipal(CloudPrincipal principal, bool full, bool write, bool read, bool writeACP, bool readACP)
		{
			CloudClientACE ace = new CloudClientACE(principal) { FullControl = full, Write = write, Read = read, WriteACP = writeACP, ReadACP = readACP };
			m_aces.Add(ace);
			return ace;
		}

		public void RemovePrincipal(string name)
		{
			m_aces.RemoveAll(a => string.Equals(a.UserName, name, StringComparison.Ordinal));
		}

		public void Save(object owner = null)
		{
			m_save(this);
		}

		public IEnumerator<CloudClientACE> GetEnumerator()
		{
			return m_aces.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public class SseCustomerKeyOptions
	{
		public SseCustomerKey SourceKey { get; set; }
		public SseCustomerKey DestinationKey { get; set; }
	}
}

namespace TorbeRo.Client.Security.Commands
{
	// The GrantPermission operation's argument: the operation's commands apply each item's access list to everything
	// under it.
	public class CloudACLProcessor
	{
		public CloudACLProcessor(List<CloudItem> items)
		{
		}
	}
}
