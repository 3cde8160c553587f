namespace BRIBELOR
{
	/// <summary>
	/// One of the six directory groups written to a management processor: the group's
	/// distinguished name and the privileges its members get. A struct, so a new
	/// GroupSetting[6] is ready to fill, and both values read "" until set, never null.
	/// </summary>
	public struct GroupSetting
	{
		private string dnValue;
		private string lgnprivValue;

		/// <summary>
		/// Distinguished name of the group; "" leaves the slot unused.
		/// </summary>
		public string dn
		{
			get { return dnValue ?? ""; }
			set { dnValue = value; }
		}

		/// <summary>
		/// Privileges of the group's members as DIR_GRPACCTn_PRIV takes them, e.g. "1,2,3"; "" for none.
		/// </summary>
		public string lgnpriv
		{
			get { return lgnprivValue ?? ""; }
			set { lgnprivValue = value; }
		}
	}
}
