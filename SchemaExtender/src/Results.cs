using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.DirectoryServices;
namespace SchemaExtender
{
	public class Results : System.Windows.Forms.UserControl
	{

		private String[] selectedFiles;
		private String directoryServer;
		private String portName;
		private String userName;
		private String password;
		private String schemaDN;
		private AuthenticationTypes authentication;
		private struct syntaxMapElement
		{
			public String ldapOID;
			public String x500OID;
			public uint MSADsyn;
		}
		private syntaxMapElement[] syntaxMap;
		private Thread updateThread;
		private FinishedUpdateD finishedUpdate;

		public System.Windows.Forms.TextBox resultsBox;

		private System.ComponentModel.Container components;

		public Results()
		{

			InitializeComponent();

			// Three parallel columns are read at the same index: an LDAP syntax OID from the XML
			// selects the attributeSyntax and oMSyntax values written for it.
			syntaxMap = new syntaxMapElement[6];

			syntaxMap[0].ldapOID = "1.3.6.1.4.1.1466.115.121.1.7";
			syntaxMap[1].ldapOID = "1.3.6.1.4.1.1466.115.121.1.12";
			syntaxMap[2].ldapOID = "1.3.6.1.4.1.1466.115.121.1.15";
			syntaxMap[3].ldapOID = "1.3.6.1.4.1.1466.115.121.1.26";
			syntaxMap[4].ldapOID = "1.3.6.1.4.1.1466.115.121.1.27";
			syntaxMap[5].ldapOID = "1.3.6.1.4.1.1466.115.121.1.40";

			syntaxMap[0].x500OID = "2.5.5.8";
			syntaxMap[1].x500OID = "2.5.5.1";
			syntaxMap[2].x500OID = "2.5.5.4";
			syntaxMap[3].x500OID = "2.5.5.5";
			syntaxMap[4].x500OID = "2.5.5.9";
			syntaxMap[5].x500OID = "2.5.5.10";

			syntaxMap[0].MSADsyn = 1;
			syntaxMap[1].MSADsyn = 127;
			syntaxMap[2].MSADsyn = 20;
			syntaxMap[3].MSADsyn = 22;
			syntaxMap[4].MSADsyn = 2;
			syntaxMap[5].MSADsyn = 4;
		}


		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.resultsBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			//
			// resultsBox
			//
			this.resultsBox.AcceptsReturn = true;
			this.resultsBox.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.resultsBox.Location = new System.Drawing.Point(8, 8);
			this.resultsBox.Multiline = true;
			this.resultsBox.Name = "resultsBox";
			this.resultsBox.ReadOnly = true;
			this.resultsBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.resultsBox.Size = new System.Drawing.Size(560, 304);
			this.resultsBox.TabIndex = 1;
			this.resultsBox.Text = "";
			//
			// Results
			//
			this.Controls.AddRange(new System.Windows.Forms.Control[] {this.resultsBox});
			this.Name = "Results";
			this.Size = new System.Drawing.Size(584, 320);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Hands a change of a page's controls to the page's thread, without waiting for it: Mono's Windows
		/// Forms is not thread-safe. Once the wizard is closed during an update the page is gone, and so is the change.
		/// </summary>
		internal static void OnPageThread(Control page, MethodInvoker change)
		{
			try
			{
				page.BeginInvoke(change);
			}
			catch (InvalidOperationException)
			{
			}
		}

		/// <summary>
		/// Adds text to a results box on its page's thread, in the order the text comes.
		/// </summary>
		internal static void AddResult(TextBox box, String text)
		{
			OnPageThread(box, delegate { box.Text += text; });
		}

		private void VerifyNetworkAddress(String networkAddress)
		{
			// Skip the ping if we are using localhost
			if (networkAddress.Length == 0)
			{
				return;
			}

			// Ping the network address before beginning.
			Ping networkCheck = new Ping();

			// The failure is written to resultsBox first, because ExtendSchemaThread does not
			// write the thrown exception again.
			if (!networkCheck.PingHost(networkAddress, 10, 1, 1000))
			{
				AddResult(resultsBox, "<ERROR: " + networkAddress
					+ " is not responding.>" + System.Environment.NewLine);
				throw new SystemException("Network address is invalid.");
			}
		}

		private void VerifyPort(String networkAddress, String portNumber)
		{
			// Skip the ping if we are using localhost
			if (networkAddress.Length == 0)
			{
				return;
			}
			if (portNumber.Length == 0)
			{
				return;
			}

			// Ping the network address before beginning.
			Ping networkCheck = new Ping();

			// Convert.ToInt32 throws on a non-numeric port, which also ends the run.
			if (!networkCheck.Feel(networkAddress, Convert.ToInt32(portNumber, 10)))
			{
				AddResult(resultsBox, "<ERROR: Port not responding.>" + System.Environment.NewLine);
				throw new SystemException("Network address is invalid.");
			}
		}

		private void VerifyDirectory(String networkAddress, String portNumber)
		{
			DirectoryEntry dc = new DirectoryEntry();

			dc.Path = "LDAP://";

			if (networkAddress.Length > 0)
			{
				dc.Path += networkAddress;
				dc.AuthenticationType = authentication;
			}
			if (portNumber.Length > 0)
			{
				dc.Path += ":" + portNumber;
			}

			dc.Path += dc.Path.EndsWith("//") ? "RootDSE" : "/RootDSE";

			dc.Username = userName;
			dc.Password = password;

			try
			{
				// Reading a RootDSE property forces the bind, so an unreachable server or rejected
				// credentials surface here as a COMException.
				String testDN = (String)dc.Properties["schemaNamingContext"][0];
			}
			catch (System.Runtime.InteropServices.COMException ce)
			{
				AddResult(resultsBox, "<ERROR: 0x" + ce.ErrorCode.ToString("x")
					+ ": " + ce.Message + ">" + System.Environment.NewLine);
				System.Console.WriteLine("VerifyDirectory failed due to: " + ce.Message);
				throw ce;
			}
		}

		private void VerifyDirectoryVersion(String networkAddress, String portNumber)
		{
			DirectoryEntry dc = new DirectoryEntry();

			dc.Path = "LDAP://";
			dc.AuthenticationType = authentication;

			if (networkAddress.Length > 0)
			{
				dc.Path += networkAddress;
				dc.AuthenticationType = authentication | AuthenticationTypes.ServerBind;
			}
			if (portNumber.Length > 0)
			{
				dc.Path += ":" + portNumber;
			}

			dc.Path += dc.Path.EndsWith("//") ? "RootDSE" : "/RootDSE";

			dc.Username = userName;
			dc.Password = password;

			try
			{
				String vendor = (String)dc.Properties["vendorName"][0];
				String version = (String)dc.Properties["vendorVersion"][0];
			}
			catch
			{
			}
		}

		private void VerifyLogin(String networkAddress, String portNumber, String userName, String pwd)
		{
			DirectoryEntry dc = new DirectoryEntry();

			dc.Path = "LDAP://";

			dc.Username = userName;
			dc.Password = pwd;

			if (networkAddress.Length > 0)
			{
				dc.Path += networkAddress;
				dc.AuthenticationType = authentication | AuthenticationTypes.ServerBind;
			}
			if (portNumber.Length > 0)
			{
				dc.Path += ":" + portNumber;
			}

			dc.Path += dc.Path.EndsWith("//") ? "RootDSE" : "/RootDSE";

			try
			{
				// Unlike VerifyDirectory, this binds with the credentials passed in as parameters.
				String testDN = (String)dc.Properties["schemaNamingContext"][0];
			}
			catch (System.Runtime.InteropServices.COMException ce)
			{
				AddResult(resultsBox, "<ERROR: 0x" + ce.ErrorCode.ToString("x")
					+ ": " + ce.Message + ">" + System.Environment.NewLine);
				throw ce;
			}
		}

		/* The registry key "HKLM/System/CCS/Services/NTDS/Parameters contains a value
		   "Schema Update Allowed" which must be true in order to modify the schema.  If it
		   is not set, we must set it to "1" before proceeding */
		private void VerifyRegistry(String server)
		{
			try
			{
				Microsoft.Win32.RegistryKey regBase = Microsoft.Win32.RegistryKey.OpenRemoteBaseKey( Microsoft.Win32.RegistryHive.LocalMachine, server);

				Microsoft.Win32.RegistryKey regKey1 = regBase.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\NTDS\Parameters");

				/* Check to see if the value is already set.  If not, set it to true (1) */
				Object schemaUpdateAllowed = regKey1.GetValue("Schema Update Allowed");
				if (schemaUpdateAllowed == null || !schemaUpdateAllowed.ToString().Equals("1"))
				{
					/* Open it up writable for Write access */
					Microsoft.Win32.RegistryKey regKey2 = regBase.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\NTDS\Parameters", true);
					regKey2.SetValue("Schema Update Allowed", 1);
				}
			}
			catch
			{
				AddResult(resultsBox, "Unable to access the registry on " + directoryServer
					+ " in order to make the schema writable. ");
				AddResult(resultsBox, "Please make sure that " + userName
					+ " has an account and has administrative access. Otherwise, use the ");
				AddResult(resultsBox, "\"Active Directory Schema\" snap-in to MMC, bring up the \"Operations Master\" dialog box, and check ");
				AddResult(resultsBox, "\"The Schema may be modified on this Domain Controller\". This might only be necessary if you are running Microsoft");
				AddResult(resultsBox, " Windows 2000 on the server.");
			}
		}

		private void VerifySettings()
		{
			VerifyNetworkAddress(directoryServer);
			VerifyPort(directoryServer, portName);
			VerifyDirectory(directoryServer, portName);
			VerifyDirectoryVersion(directoryServer, portName);
			VerifyLogin(directoryServer, portName, userName, password);
		}

		private void UpdateSchemaCache()
		{
			DirectoryEntry de = new DirectoryEntry();

			de.Password = password;
			de.Username = userName;
			de.AuthenticationType = authentication;
			de.Path = "LDAP://" + directoryServer;
			if (directoryServer.Length != 0)
			{
				de.Path += "/";
			}
			de.Path += "rootDSE";

			// Writing schemaUpdateNow on rootDSE asks the server to reload its schema cache.
			de.Properties["schemaUpdateNow"].Add(1);
			de.CommitChanges();
		}

		// Get the DN of the schema partition, so we know where to put the
		// new attributes and classes
		private void GetSchemaDN()
		{
			schemaDN = null;
			DirectoryEntry dc = new DirectoryEntry();
			dc.Path = "LDAP://" + directoryServer;
			if (directoryServer.Length != 0)
			{
				dc.Path += "/";
			}
			dc.Path += "RootDSE";
			dc.Username = userName;
			dc.Password = password;
			// This throws if the property cannot be read, and the run ends before any file is
			// opened.
			schemaDN = (String)dc.Properties["schemaNamingContext"][0];
		}

		private void ParseAttributeTypes(XmlTextReader reader, DirectoryEntries dc)
		{
			/* XML File Attributes */
			String name = "";
			String desc = "";
			String oid = "";
			String syntax = "";
			String sVal = "";
			int depth = reader.Depth;
			int origDepth = reader.Depth;
			bool success = true;

			AddResult(resultsBox, "Attributes:" + System.Environment.NewLine);
			AddResult(resultsBox, "----------" + System.Environment.NewLine);
			while (reader.Read() && success != false)
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:

						/* If we find an attribute element, pass along the text */
						if (reader.Name.Equals("ATTRIBUTE"))
						{
							// name and desc are reset for each element, so an ATTRIBUTE
							// without NAME or DESC does not reuse the previous values.
							origDepth = reader.Depth;
							name = "";
							desc = "";
							oid = reader.GetAttribute("OID");
							syntax = reader.GetAttribute("SYNTAX");
							sVal = reader.GetAttribute("SINGLE_VALUE");
							// A missing SYNTAX attribute makes syntax null, and IndexOf then
							// throws outside the try below, ending the run.
							int brace = syntax.IndexOf('{');
							if (brace > 0)
							{
								// Drops the '{' and the bound after it, so
								// "1.3.6.1.4.1.1466.115.121.1.15{64}" becomes
								// "1.3.6.1.4.1.1466.115.121.1.15" and can match syntaxMap. A '{' at
								// index 0 is kept.
								syntax = syntax.Remove(brace);
							}
						}
						/* If we find the name element, move along the text to the next tag */
						else if (reader.Name.Equals("NAME"))
						{
							name = reader.ReadString();
						}
						/* If we find the description element, move along the text to the next tag */
						else if (reader.Name.Equals("DESC"))
						{
							desc = reader.ReadString();
						}
						break;

					case XmlNodeType.EndElement:

						/* End of the "Attribute" element */
						/* if this is the end of the original tag, add the schema element */
						if (origDepth == reader.Depth)
						{
							AddResult(resultsBox, name + System.Environment.NewLine);
							AddResult(resultsBox, "   OID:          " + oid + System.Environment.NewLine);
							AddResult(resultsBox, "   Syntax:       " + syntax + System.Environment.NewLine);
							AddResult(resultsBox, "   Single Value: " + sVal + System.Environment.NewLine);
							AddResult(resultsBox, "   Description:  " + desc + System.Environment.NewLine);

							try
							{
								/* add details to be passed to the directory server */
								DirectoryEntry newAttribute = dc.Add("CN=" + name, "attributeSchema");
								newAttribute.Properties["cn"].Add(name);
								newAttribute.Properties["attributeID"].Add(oid);
								newAttribute.Properties["description"].Add(desc);
								newAttribute.Properties["lDAPDisplayName"].Add(name);
								newAttribute.Properties["showInAdvancedViewOnly"].Add(false);
								if ("TRUE".Equals(sVal))
								{
									newAttribute.Properties["isSingleValued"].Add(true);
								}
								else
								{
									newAttribute.Properties["isSingleValued"].Add(false);
								}

								// The three columns share an index. A syntax with no match leaves
								// attributeSyntax and oMSyntax unset.
								foreach (syntaxMapElement mapping in syntaxMap)
								{
									if (mapping.ldapOID.Equals(syntax))
									{
										newAttribute.Properties["attributeSyntax"].Add(mapping.x500OID);
										newAttribute.Properties["oMSyntax"].Add((int)mapping.MSADsyn);
										break;
									}
								}
								newAttribute.CommitChanges();
								AddResult(resultsBox, "<SUCCESS>" + System.Environment.NewLine + System.Environment.NewLine);
							}
							catch (System.Runtime.InteropServices.COMException ce)
							{
								// A COM error is only reported as a warning, and parsing moves on
								// to the next attribute. Only the access error below is rethrown,
								// which ends the run.
								AddResult(resultsBox, "<WARNING 0x" + ce.ErrorCode.ToString("x") + ": " + ce.Message + ">" +
									System.Environment.NewLine + System.Environment.NewLine);
							}
							catch (System.UnauthorizedAccessException ue)
							{
								AddResult(resultsBox, "<ERROR: " + ue.Message + ">" + System.Environment.NewLine);
								AddResult(resultsBox, "Verify that " + userName + " is a Schema Administrator for this domain." + System.Environment.NewLine + System.Environment.NewLine);

								throw ue;
							}
						}

						/* End of all schema elements */
						if (depth == reader.Depth)
						{
							return;
						}

						break;
				}
			}
			AddResult(resultsBox, System.Environment.NewLine);
		}

		private void ParseObjectClasses(XmlTextReader reader, DirectoryEntries dc)
		{
			bool success = true;
			String name = "";
			String desc = "";
			String oid = "";
			String type = "";

			/* we don't know how many superclasses or attributes there will be, so
			   we save them in lists */
			System.Collections.Queue superClasses = new System.Collections.Queue();
			System.Collections.Queue mayContain = new System.Collections.Queue();
			System.Collections.Queue mustContain = new System.Collections.Queue();
			int depth = reader.Depth;
			int origDepth = reader.Depth;

			AddResult(resultsBox, "Classes:" + System.Environment.NewLine);
			AddResult(resultsBox, "-------" + System.Environment.NewLine);
			while (reader.Read() && success != false)
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Element:

						/* If we find an attribute element, save the element so we can see when it
						   ends and pass along the text */
						if (reader.Name.Equals("CLASS"))
						{
							origDepth = reader.Depth;
							oid = reader.GetAttribute("OID");
							type = reader.GetAttribute("TYPE");
						}
						/* If we find the name element, move along the text to the next tag */
						else if (reader.Name.Equals("NAME"))
						{
							name = reader.ReadString();
						}
						/* If we find the description element, move along the text to the next tag */
						else if (reader.Name.Equals("DESC"))
						{
							desc = reader.ReadString();
						}
						/* If we find the classes element, dive down into this element and read
						   all the class names */
						else if (reader.Name.Equals("SUPERCLASSES"))
						{
							bool subFound = false;

							// The condition tests subFound before calling Read, so the reader stops
							// on the first end tag and the node after it reaches the outer switch.
							// That first end tag ends the list, so CLASS children must be
							// self-closing.
							while (subFound == false && reader.Read())
							{
								switch (reader.NodeType)
								{
									case XmlNodeType.Element:
										if (reader.Name.Equals("CLASS"))
										{
											superClasses.Enqueue(reader.GetAttribute("NAME"));
										}
										break;

									case XmlNodeType.EndElement:
										subFound = true;
										break;
								}
							}
						}
						/* If we find the MAY element, dive down into this element and read
						   all the names of the attributes that we MAY identify within the class */
						else if (reader.Name.Equals("MAY"))
						{
							bool subFound = false;

							// Same reading rule as the SUPERCLASSES loop: the first end tag ends
							// the list, and the node after it is read by the outer switch.
							while (subFound == false && reader.Read())
							{
								switch (reader.NodeType)
								{
									case XmlNodeType.Element:
										if (reader.Name.Equals("ATTRIBUTE"))
										{
											mayContain.Enqueue(reader.GetAttribute("NAME"));
										}
										break;

									case XmlNodeType.EndElement:
										subFound = true;
										break;
								}
							}
						}
						/* If we find the MUST element, dive down into this element and read
						   all the names of the attributes that we MUST identify within the class */
						else if (reader.Name.Equals("MUST"))
						{
							bool subFound = false;

							// Same reading rule as the SUPERCLASSES loop: the first end tag ends
							// the list, and the node after it is read by the outer switch.
							while (subFound == false && reader.Read())
							{
								switch (reader.NodeType)
								{
									case XmlNodeType.Element:
										if (reader.Name.Equals("ATTRIBUTE"))
										{
											mustContain.Enqueue(reader.GetAttribute("NAME"));
										}
										break;

									case XmlNodeType.EndElement:
										subFound = true;
										break;
								}
							}
						}
						else if (reader.Name.Equals("ATTRIBUTE"))
						{
							for (int i = 0; i < reader.AttributeCount; i++)
							{
								// ATTRIBUTE elements outside MAY and MUST are only echoed, one
								// line per attribute value, and are not added to the class.
								AddResult(resultsBox, "Name:          " + reader.GetAttribute(i) + System.Environment.NewLine);
							}
						}
						break;

					case XmlNodeType.EndElement:

						/* If this is the end of the object class element, update AD */
						if (origDepth == reader.Depth)
						{
							AddResult(resultsBox, name + System.Environment.NewLine);
							AddResult(resultsBox, "   OID:          " + oid + System.Environment.NewLine);
							AddResult(resultsBox, "   Type:         " + type + System.Environment.NewLine);
							AddResult(resultsBox, "   Description:  " + desc + System.Environment.NewLine);

							try
							{
								/* add details to be passed to the directory server */
								DirectoryEntry newClass = dc.Add("CN=" + name, "classSchema");
								newClass.Properties["cn"].Add(name);
								newClass.Properties["lDAPDisplayName"].Add(name);
								newClass.Properties["description"].Add(desc);
								newClass.Properties["governsID"].Add(oid);
								newClass.Properties["defaultHidingValue"].Add(true);
								newClass.Properties["showInAdvancedViewOnly"].Add(false);

								/* for all saved superclasses... add them to the directory server */
								while (superClasses.Count > 0)
								{
									String superClassName = (String)superClasses.Dequeue();
									newClass.Properties["subClassOf"].Add(superClassName);
									AddResult(resultsBox, "   Superclass:   " + superClassName + System.Environment.NewLine);
								}

								/* for all saved "may contain" attributes... add them to the directory server */
								while (mayContain.Count > 0)
								{
									String mayContainName = (String)mayContain.Dequeue();
									newClass.Properties["mayContain"].Add(mayContainName);
									AddResult(resultsBox, "   Attrib (may): " + mayContainName + System.Environment.NewLine);
								}

								/* for all saved "must contain" attributes... add them to the directory server */
								while (mustContain.Count > 0)
								{
									String mustContainName = (String)mustContain.Dequeue();
									newClass.Properties["mustContain"].Add(mustContainName);
									AddResult(resultsBox, "   Attrib (must):" + mustContainName + System.Environment.NewLine);
								}

								/* Figure out what type the class is */
								if (type.Equals("STRUCTURAL"))
								{
									newClass.Properties["objectClassCategory"].Add(1);
								}
								else if (type.Equals("ABSTRACT"))
								{
									newClass.Properties["objectClassCategory"].Add(2);
								}
								else if (type.Equals("AUXILIARY"))
								{
									newClass.Properties["objectClassCategory"].Add(3);
								}
								else
								{
									throw new SystemException("Invalid type in \"" + name + "\" xml file.");
								}
								newClass.CommitChanges();
								AddResult(resultsBox, "<SUCCESS>" + System.Environment.NewLine + System.Environment.NewLine);
							}
							catch (System.Runtime.InteropServices.COMException ce)
							{
								AddResult(resultsBox, "<WARNING 0x" + ce.ErrorCode.ToString("x") + ": " + ce.Message + ">" +
									System.Environment.NewLine + System.Environment.NewLine);
								// Only this one error code lets the remaining classes be
								// processed. Any other COM error stops this loop, and ExtendSchema
								// then goes on reading the rest of the same file.
								if (ce.ErrorCode != -2147019886)
								{
									success = false;
								}
							}
						}

						/* End of all schema elements */
						if (depth == reader.Depth)
						{
							return;
						}
						break;
				}
			}
			AddResult(resultsBox, System.Environment.NewLine);
		}

		private void ExtendSchema(XmlTextReader reader)
		{
			bool schemadefFound = false;

			// While there is more data...
			while (reader.Read())
			{
				if (reader.NodeType == XmlNodeType.Element)
				{
					/* Find the beginning tag indicating that this document is a schema document */
					if (reader.Name.Equals("SCHEMADEF"))
					{
						// GetAttribute(0) is the first attribute of SCHEMADEF, and it throws if
						// the element has none.
						AddResult(resultsBox, "Sending " + reader.GetAttribute(0) + " schema:" + System.Environment.NewLine);
						AddResult(resultsBox, "******************************************************************" + System.Environment.NewLine + System.Environment.NewLine);
						schemadefFound = true;
					}
					/* Find the beginning tag indicating that attributes are defined */
					else if (reader.Name.Equals("ATTRIBUTETYPES"))
					{
						// SCHEMADEF must come before either definition block in the file.
						if (!schemadefFound)
							throw new Exception("Invalid XML file");

						// Connect to the directory
						DirectoryEntry dc = new DirectoryEntry("LDAP://" + directoryServer + (directoryServer.Length != 0 ? "/" : "") + schemaDN);
						dc.Password = password;
						dc.Username = userName;
						dc.AuthenticationType = authentication;

						DirectoryEntries entries = dc.Children;
						ParseAttributeTypes(reader, entries);
						dc.Dispose();
						// Refreshing the schema cache after the attributes are committed lets
						// classes in a later OBJECTCLASSES block name them in mayContain and
						// mustContain.
						UpdateSchemaCache();
					}
					/* Find the beginning tag indicating that classes are defined */
					else if (reader.Name.Equals("OBJECTCLASSES"))
					{
						if (!schemadefFound)
							throw new Exception("Invalid XML file");

						// Connect to the directory
						DirectoryEntry dc = new DirectoryEntry("LDAP://" + directoryServer + (directoryServer.Length != 0 ? "/" : "") + schemaDN);
						dc.Password = password;
						dc.Username = userName;
						dc.AuthenticationType = authentication;

						DirectoryEntries entries = dc.Children;
						ParseObjectClasses(reader, entries);
						dc.Dispose();
						UpdateSchemaCache();
					}
				}
			}
		}

		private void ExtendSchemaThread()
		{
			// Clear out old results
			OnPageThread(resultsBox, delegate { resultsBox.Text = ""; });
			bool verified = false;

			try
			{
				// A failed verify writes its own message before it throws; any other failure is
				// written by the catch below.
				VerifySettings();
				verified = true;

				// If we have a port number... we have to join it to the network name
				if (portName.Length > 0)
				{
					// The port is joined only after VerifySettings, because those checks append it
					// themselves. From here on, every path built from directoryServer carries
					// "host:port".
					directoryServer += ":" + portName;
				}

				// Get the schema DN for this directory
				GetSchemaDN();

				// For each of the files...
				foreach (string selectedFile in selectedFiles)
				{
					// Null entries in the file list are skipped.
					if (selectedFile != null)
					{
						// ... open the file...
						using (XmlTextReader reader = new XmlTextReader(selectedFile))
						{
							// With no resolver, DTDs and external entities named by the definition
							// files are not fetched.
							reader.XmlResolver = null;

							// ... and extend the schema
							ExtendSchema(reader);
						}
						AddResult(resultsBox, System.Environment.NewLine);
					}
				}

				// add display specifiers
				DisplaySpecifiers dpd = new DisplaySpecifiers(directoryServer,
					authentication, userName, password, ref resultsBox);
				dpd.Install();
			}
			catch (Exception e)
			{
				// This gets caught if a bad verify gets called also: the network and directory
				// errors it throws are written already
				if (verified || (!(e is System.Runtime.InteropServices.COMException) && e.GetType() != typeof(SystemException)))
				{
					AddResult(resultsBox, "<ERROR: " + e.Message + ">" + System.Environment.NewLine);
				}
			}
			finally
			{
				// This runs on success and on failure, so the caller is always notified, on the
				// page's thread.
				OnPageThread(this, delegate { finishedUpdate(); });
			}
		}

		public void StartUpdate(String[] selectedFiles, String directoryServer,
			String portName, bool useSSL, String userName, String password,
			FinishedUpdateD finishedUpdate)
		{
			this.selectedFiles = selectedFiles;
			this.directoryServer = directoryServer;
			this.portName = portName;
			this.userName = userName;
			this.password = password;
			this.finishedUpdate = finishedUpdate;

			// With no server, authentication starts at None and gets only Secure or Encryption
			// added. FastBind is included only when a server is named.
			if (directoryServer.Length > 0)
			{
				authentication = AuthenticationTypes.FastBind;
			}
			if (useSSL)
			{
				authentication = authentication | AuthenticationTypes.Encryption;
			}
			else
			{
				authentication = authentication | AuthenticationTypes.Secure;
			}

			// The work runs off the UI thread. StartUpdate returns at once, and finishedUpdate
			// signals completion.
			updateThread = new Thread(new ThreadStart(ExtendSchemaThread));
			updateThread.Start();
		}

		public String title
		{
			get
			{
				return "Results";
			}
		}

		public String description
		{
			get
			{
				return "This page shows the results of updating the schema in Active Directory.";
			}
		}
	}
}
