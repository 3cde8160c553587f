using System;
using System.Collections;
using System.Windows.Forms;

namespace BRIBELOR
{
	/// <summary>
	/// Orders list view rows by the network address in their first column. IPv4 addresses
	/// compare octet by octet and come first; host names and other values follow in text order.
	/// </summary>
	public class Sort : IComparer
	{
		public int Compare(object x, object y)
		{
			string a = ((ListViewItem) x).Text;
			string b = ((ListViewItem) y).Text;
			long ka = IPv4Key(a);
			long kb = IPv4Key(b);

			if (ka >= 0 && kb >= 0)
			{
				return ka.CompareTo(kb);
			}
			if (ka >= 0 || kb >= 0)
			{
				return (ka >= 0) ? -1 : 1;
			}
			return String.Compare(a, b, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns the address as a number, or -1 when the text is not a dotted IPv4 address.
		/// </summary>
		private static long IPv4Key(string address)
		{
			string[] octets = address.Trim().Split('.');
			if (octets.Length != 4)
			{
				return -1;
			}

			long key = 0;
			foreach (string octet in octets)
			{
				byte value;
				if (!Byte.TryParse(octet, out value))
				{
					return -1;
				}
				key = (key << 8) + value;
			}
			return key;
		}
	}
}
