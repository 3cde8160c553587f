/*
 * Writes Active Directory display-specifier entries and schema class changes for the cynotroRole
 * and cynotroTarget classes, and reports each step as text through Results.AddResult into a
 * TextBox that the caller supplies. The constructor stores the server, credentials and
 * authentication setting, and Install then starts a worker thread that runs InstallThread. That
 * thread first reads the configuration and schema naming contexts from RootDSE into configDN and
 * schemaDN. Every later path is built from those two values, so that read must come first, and if
 * it fails the run ends. The thread then creates the two display specifiers if they are absent,
 * appends a context-menu value to two existing specifiers, and appends an auxiliary class to three
 * schema classes, each step catching its own directory errors so that later steps still run.
 */
using System;
using System.DirectoryServices;
using System.Threading;
using System.Windows.Forms;

namespace SchemaExtender
{
   /// <summary>
   /// This class handles the installation of the display specifier
   /// configuration for Active Directory.
   /// </summary>
   public class DisplaySpecifiers
   {
      /// <summary>
      /// Configuration naming context.
      /// </summary>
      string configDN;

      /// <summary>
      /// Schema naming context.
      /// </summary>
      string schemaDN;

      /// <summary>
      /// Directory server DNS name.
      /// </summary>
      string directoryServer;

      /// <summary>
      /// Username with schema admin rights.
      /// </summary>
      string userName;

      /// <summary>
      /// Password for schema admin account.
      /// </summary>
      string password;

      /// <summary>
      /// Applied to every DirectoryEntry this class binds, together with userName and password, so
      /// all steps use one identity and binding method.
      /// </summary>
      AuthenticationTypes authentication;
      /// <summary>
      /// Reference to a textbox for displaying results.
      /// </summary>
      TextBox resultsBox;

      /// <summary>
      /// Simple constructor that sets up class variables.
      /// </summary>
      public DisplaySpecifiers(
         string directoryServer,
         AuthenticationTypes authentication,
         string userName,
         string password,
         ref TextBox resultsBox)
      {
         this.directoryServer = directoryServer;
         this.userName = userName;
         this.password = password;
         // The ref only lets the constructor read the caller's variable; the reference is fixed
         // here, so pointing the caller's variable at another TextBox afterwards does not redirect
         // output.
         this.resultsBox = resultsBox;
         this.authentication = authentication;
      }

      /// <summary>
      /// Get the configuration and schema naming contexts.
      /// </summary>
      void GetConfigNamingContext()
      {
         // Cleared first so that, if a read below fails, neither field keeps a value from an
         // earlier call.
         configDN = null;
         schemaDN = null;
         // Get handle to rootDSE for schema naming context and config naming context.
         DirectoryEntry rootDSE = new DirectoryEntry();
         // RootDSE is read with the authentication setting passed to the constructor, like every
         // later step.
         rootDSE.AuthenticationType = authentication;
         rootDSE.Path = "LDAP://" + directoryServer;
         if (directoryServer.Length != 0)
            rootDSE.Path += "/";
         rootDSE.Path += "RootDSE";
         rootDSE.Username = userName;
         rootDSE.Password = password;
         try {
            // DirectoryEntry binds on first property access, so a wrong server, bad credentials or
            // an unsuitable authentication setting shows up here as a COMException rather than
            // when the path was set. Index 0 takes the attribute's single value.
            configDN = (string)rootDSE.Properties["configurationNamingContext"][0];
         }
         catch (System.Runtime.InteropServices.COMException ce) {
            // ErrorCode is written as lowercase hex without padding; for example, a code of 255
            // prints as "0xff".
            Results.AddResult(resultsBox, "<ERROR: 0x" + ce.ErrorCode.ToString("x") + ": " + ce.Message + ">" + Environment.NewLine);
            // Rethrowing ends InstallThread, so a failed RootDSE read stops the whole install.
            throw ce;
         }
         try {
            // Read in its own step; both values are needed before any install step, because the
            // display specifiers live under configDN and the classes changed in BindAuxClasses
            // live under schemaDN.
            schemaDN = (string)rootDSE.Properties["schemaNamingContext"][0];
         }
         catch (System.Runtime.InteropServices.COMException ce2) {
            Results.AddResult(resultsBox, "<ERROR: 0x" + ce2.ErrorCode.ToString("x") + ": " + ce2.Message + ">" + Environment.NewLine);
            throw ce2;
         }
      }

      /// <summary>
      /// Install display specifier for cynotroRole entry.
      /// </summary>
      void InstallhpqRoleDisplay()
      {
         // Creates cn=cynotroRole-Display only when it is absent; an existing entry is left
         // exactly as it is, so a rerun neither duplicates nor updates it.
         Results.AddResult(resultsBox, "...Installing cynotroRole-Display." + Environment.NewLine);
         DirectoryEntry entry = new DirectoryEntry();
         entry.AuthenticationType = authentication;
         entry.Password = password;
         entry.Username = userName;
         entry.Path = "LDAP://" + directoryServer + (directoryServer.Length != 0 ? "/" : "") + "cn=cynotroRole-Display,cn=409,cn=DisplaySpecifiers," + configDN;
         // See if the entry already exists.
         try {
            // RefreshCache forces a bind and a read, so returning normally means the entry exists.
            // Here any exception type, not only COMException, is taken to mean the entry is absent
            // and leads to the creation branch.
            entry.RefreshCache();
            Results.AddResult(resultsBox, "cynotroRole-Display exists. No changes made." + Environment.NewLine);
         }
         catch {
            try {
               // Binds the parent container that the new entry is created in, using the same
               // credentials and authentication as the existence check.
               DirectoryEntry dsp409 = new DirectoryEntry("LDAP://" + directoryServer + (directoryServer.Length != 0 ? "/" : "") + "cn=409,cn=DisplaySpecifiers," + configDN);
               dsp409.Password = password;
               dsp409.Username = userName;
               dsp409.AuthenticationType = authentication;

               DirectoryEntries children = dsp409.Children;
               // Add only builds the child in memory; nothing reaches the server until
               // CommitChanges, so every property set below goes out with the one create request.
               DirectoryEntry roleDisplay = children.Add("CN=cynotroRole-Display", "Display-Specifier");
               roleDisplay.Properties["objectClass"].Add("displaySpecifier");
               // Multi-valued attributes such as adminPropertyPages and attributeDisplayNames get
               // one Add call per value, and all the values are kept.
               roleDisplay.Properties["adminContextMenu"].Add("1,{08eb4fa6-6ffd-11d1-b0e0-00c04fd8dca6}");
               roleDisplay.Properties["adminDisplayName"].Add("DRARORO Role");
               roleDisplay.Properties["adminPropertyPages"].Add("6,{8161F31B-C3B2-4204-9718-B38C79219073}");
               roleDisplay.Properties["adminPropertyPages"].Add("5,{18032652-F234-470D-BA25-2B34FD3F84BA}");
               roleDisplay.Properties["adminPropertyPages"].Add("1,{6dfe6489-a212-11d0-bcd5-00c04fd8d5b6}");
               roleDisplay.Properties["adminPropertyPages"].Add("2,{6dfe648b-a212-11d0-bcd5-00c04fd8d5b6}");
               roleDisplay.Properties["adminPropertyPages"].Add("3,{6dfe6488-a212-11d0-bcd5-00c04fd8d5b6}");
               roleDisplay.Properties["adminPropertyPages"].Add("4,{4E40F770-369C-11d0-8922-00A024AB2DBB}");
               // Each attributeDisplayNames value is an "attribute,label" pair; for example,
               // "l,City" shows attribute l under the label City.
               roleDisplay.Properties["attributeDisplayNames"].Add("cn,Name");
               roleDisplay.Properties["attributeDisplayNames"].Add("c,Country Abbreviation");
               roleDisplay.Properties["attributeDisplayNames"].Add("description,Description");
               roleDisplay.Properties["attributeDisplayNames"].Add("l,City");
               roleDisplay.Properties["attributeDisplayNames"].Add("managedBy,Managed By");
               roleDisplay.Properties["attributeDisplayNames"].Add("member,Members");
               roleDisplay.Properties["attributeDisplayNames"].Add("info,Notes");
               roleDisplay.Properties["attributeDisplayNames"].Add("distinguishedName,X500 Distinguished Name");
               roleDisplay.Properties["attributeDisplayNames"].Add("physicalDeliveryOfficeName,Office Location");
               roleDisplay.Properties["attributeDisplayNames"].Add("url,Web Page Address (Others)");
               roleDisplay.Properties["attributeDisplayNames"].Add("wWWHomePage,Web Page Address");
               roleDisplay.Properties["attributeDisplayNames"].Add("samAccountName,Group name (pre-Windows 2000)");
               roleDisplay.Properties["classDisplayName"].Add("DRARORO Role");
               roleDisplay.Properties["contextMenu"].Add("0,{62AE1F9A-126A-11D0-A14B-0800361B1103}");
               roleDisplay.Properties["iconPath"].Add("0,hpqdemco.dll,2");
               roleDisplay.Properties["shellPropertyPages"].Add("2,{dde2c5e9-c8ae-11d0-bcdb-00c04fd8d5b6}");
               roleDisplay.Properties["shellPropertyPages"].Add("1,{f5d121ee-c8ac-11d0-bcdb-00c04fd8d5b6}");
               roleDisplay.Properties["showInAdvancedViewOnly"].Add(false);
               roleDisplay.Properties["treatAsLeaf"].Add(true);
               // Additional entries for new attributes.
               roleDisplay.Properties["attributeDisplayNames"].Add("cynotroTargetMembership,Role Member Devices");
               roleDisplay.Properties["attributeDisplayNames"].Add("cynotroRoleTimeRestriction,Time Restrictions");
               roleDisplay.Properties["attributeDisplayNames"].Add("cynotroRoleIPRestrictionDefault,Unlisted IP Client Access");
               roleDisplay.Properties["attributeDisplayNames"].Add("cynotroRoleIPRestrictions,IP Network Address Restrictions");
               roleDisplay.Properties["attributeDisplayNames"].Add("cynotroLOMRightLogin,Login");
               roleDisplay.Properties["attributeDisplayNames"].Add("cynotroLOMRightRemoteConsole,Remote Console");
               roleDisplay.Properties["attributeDisplayNames"].Add("cynotroLOMRightVirtualMedia,Virtual Media");
               roleDisplay.Properties["attributeDisplayNames"].Add("cynotroLOMRightServerReset,Server Reset and Power");
               roleDisplay.Properties["attributeDisplayNames"].Add("cynotroLOMRightLocalUserAdmin,Administer Local User Accounts");
               roleDisplay.Properties["attributeDisplayNames"].Add("cynotroLOMRightConfigureSettings,Administer Local Device Settings");
               // Writes the whole new entry at once; a failure here is caught below and nothing
               // further is attempted for this entry.
               roleDisplay.CommitChanges();
               Results.AddResult(resultsBox, "<SUCCESS>" + Environment.NewLine);
            }
            catch (System.Runtime.InteropServices.COMException ce) {
               // A directory error while creating is reported as a WARNING and the run continues
               // with the next step; an access refusal is reported as an ERROR and also continues.
               // Other exception types are not caught here.
               Results.AddResult(resultsBox, "<WARNING: 0x" + ce.ErrorCode.ToString("x") + ": " + ce.Message + ">" + Environment.NewLine);
            }
            catch (System.UnauthorizedAccessException ae) {
               Results.AddResult(resultsBox, "<ERROR: " + ae.Message + ">" + Environment.NewLine);
            }
         }
      }

      /// <summary>
      /// Install display specifier for cynotroTarget entry.
      /// </summary>
      void InstallhpqTargetDisplay()
      {
         // Same check-then-create pattern as the role entry, for cn=cynotroTarget-Display, with a
         // shorter set of pages and a single extra label.
         Results.AddResult(resultsBox, "...Installing cynotroTarget-Display." + Environment.NewLine);
         DirectoryEntry entry = new DirectoryEntry();
         entry.Password = password;
         entry.Username = userName;
         entry.AuthenticationType = authentication;
         entry.Path = "LDAP://" + directoryServer + (directoryServer.Length != 0 ? "/" : "") + "cn=cynotroTarget-Display,cn=409,cn=DisplaySpecifiers," + configDN;
         // See if the entry already exists.
         try {
            entry.RefreshCache();
            Results.AddResult(resultsBox, "cynotroTarget-Display exists. No changes made." + Environment.NewLine);
         }
         catch (System.Runtime.InteropServices.COMException) {
            try {
               DirectoryEntry dsp409 = new DirectoryEntry("LDAP://" + directoryServer + (directoryServer.Length != 0 ? "/" : "") + "cn=409,cn=DisplaySpecifiers," + configDN);
               dsp409.Password = password;
               dsp409.Username = userName;
               dsp409.AuthenticationType = authentication;

               DirectoryEntries children = dsp409.Children;
               DirectoryEntry targetDisplay = children.Add("CN=cynotroTarget-Display", "Display-Specifier");
               targetDisplay.Properties["objectClass"].Add("displaySpecifier");
               targetDisplay.Properties["adminContextMenu"].Add("1,{08eb4fa6-6ffd-11d1-b0e0-00c04fd8dca6}");
               targetDisplay.Properties["adminDisplayName"].Add("DRARORO Target");
               targetDisplay.Properties["adminPropertyPages"].Add("7,{8161F31B-C3B2-4204-9718-B38C79219073}");
               targetDisplay.Properties["adminPropertyPages"].Add("6,{18032652-F234-470D-BA25-2B34FD3F84BA}");
               targetDisplay.Properties["adminPropertyPages"].Add("1,{6dfe6485-a212-11d0-bcd5-00c04fd8d5b6}");
               targetDisplay.Properties["adminPropertyPages"].Add("3,{6dfe6488-a212-11d0-bcd5-00c04fd8d5b6}");
               targetDisplay.Properties["adminPropertyPages"].Add("4,{4E40F770-369C-11d0-8922-00A024AB2DBB}");
               targetDisplay.Properties["attributeDisplayNames"].Add("cn,Name");
               // The only cynotro attribute label on this entry.
               targetDisplay.Properties["attributeDisplayNames"].Add("cynotroRoleMembership,Role Membership");
               targetDisplay.Properties["classDisplayName"].Add("DRARORO Target");
               targetDisplay.Properties["contextMenu"].Add("0,{62AE1F9A-126A-11D0-A14B-0800361B1103}");
               targetDisplay.Properties["iconPath"].Add("0,hpqdemco.dll,3");
               // Unlike the role entry, no shellPropertyPages or treatAsLeaf values are set.
               targetDisplay.Properties["showInAdvancedViewOnly"].Add(false);
               // As in the role method, every value above goes out in this one create request.
               targetDisplay.CommitChanges();
               Results.AddResult(resultsBox, "<SUCCESS>" + Environment.NewLine);
            }
            catch (System.Runtime.InteropServices.COMException ce) {
               Results.AddResult(resultsBox, "<WARNING: 0x" + ce.ErrorCode.ToString("x") + ": " + ce.Message + ">" + Environment.NewLine);
            }
            catch (System.UnauthorizedAccessException ae) {
               Results.AddResult(resultsBox, "<ERROR: " + ae.Message + ">" + Environment.NewLine);
            }
         }
      }

      /// <summary>
      /// Fix missing context menus.
      /// </summary>
      void InstallContextMenus()
      {
         // Changes two display specifiers that already exist rather than creating them; the same
         // adminContextMenu value is appended to each.
         DirectoryEntry dsp409 = new DirectoryEntry();
         dsp409.Password = password;
         dsp409.Username = userName;
         dsp409.Path = "LDAP://" + directoryServer + (directoryServer.Length != 0 ? "/" : "") + "cn=409,cn=DisplaySpecifiers," + configDN;
         dsp409.AuthenticationType = authentication;
         Results.AddResult(resultsBox, Environment.NewLine);
         Results.AddResult(resultsBox, "Updating context menus." + Environment.NewLine);
         Results.AddResult(resultsBox, "-------- ------- ------" + Environment.NewLine);
         try {
            Results.AddResult(resultsBox, "...Modifying container-Display." + Environment.NewLine);
            // DirectoryEntries.Find throws a COMException-derived error when the child does not
            // exist, so a missing container-Display ends up in the WARNING branch.
            DirectoryEntry containerDisplay = dsp409.Children.Find("CN=container-Display");
            // Add appends to the values already stored on the entry; the existing context menus
            // stay in place.
            containerDisplay.Properties["adminContextMenu"].Add("6,{18032652-F234-470D-BA25-2B34FD3F84BA}");
            containerDisplay.CommitChanges();
            Results.AddResult(resultsBox, "<SUCCESS>" + Environment.NewLine);

         }
         catch (System.Runtime.InteropServices.COMException ce) {
            Results.AddResult(resultsBox, "<WARNING: 0x" + ce.ErrorCode.ToString("x") + ": " + ce.Message + ">" + Environment.NewLine);
         }
         catch (System.UnauthorizedAccessException ae) {
            Results.AddResult(resultsBox, "<ERROR: " + ae.Message + ">" + Environment.NewLine);
         }
         // Kept in its own try block so that a failure on container-Display does not skip
         // organizationalUnit-Display.
         try {
            Results.AddResult(resultsBox, "...Modifying organizationalUnit-Display." + Environment.NewLine);
            DirectoryEntry ouDisplay = dsp409.Children.Find("CN=organizationalUnit-Display");
            ouDisplay.Properties["adminContextMenu"].Add("6,{18032652-F234-470D-BA25-2B34FD3F84BA}");
            ouDisplay.CommitChanges();
            Results.AddResult(resultsBox, "<SUCCESS>" + Environment.NewLine);
         }
         catch (System.Runtime.InteropServices.COMException ce) {
            Results.AddResult(resultsBox, "<WARNING: 0x" + ce.ErrorCode.ToString("x") + ": " + ce.Message + ">" + Environment.NewLine);
         }
         catch (System.UnauthorizedAccessException ae) {
            Results.AddResult(resultsBox, "<ERROR: " + ae.Message + ">" + Environment.NewLine);
         }
      }

      /// <summary>
      /// Bind the new auxiliary classes to existing classes.
      /// </summary>
      void BindAuxClasses()
      {
         // Works on class definitions under schemaDN, not on display specifiers. With schemaDN
         // "CN=Schema,CN=Configuration,DC=x,DC=y" this binds
         // "cn=cynotroRole,CN=Schema,CN=Configuration,DC=x,DC=y".
         DirectoryEntry cynotroClass = new DirectoryEntry();
         cynotroClass.Password = password;
         cynotroClass.Username = userName;
         cynotroClass.Path = "LDAP://" + directoryServer + (directoryServer.Length != 0 ? "/" : "") + "cn=cynotroRole," + schemaDN;
         cynotroClass.AuthenticationType = authentication;
         Results.AddResult(resultsBox, Environment.NewLine);
         Results.AddResult(resultsBox, "Binding auxiliary classes." + Environment.NewLine);
         Results.AddResult(resultsBox, "------- --------- --------" + Environment.NewLine);
         try {
            Results.AddResult(resultsBox, "...Modifying cynotroRole." + Environment.NewLine);
            // Appends cynotroLOMv100 to the class's auxiliaryClass values, keeping any values
            // already present.
            cynotroClass.Properties["auxiliaryClass"].Add("cynotroLOMv100");
            cynotroClass.CommitChanges();
            Results.AddResult(resultsBox, "<SUCCESS>" + Environment.NewLine);
         }
         catch (System.Runtime.InteropServices.COMException ce) {
            Results.AddResult(resultsBox, "<WARNING: 0x" + ce.ErrorCode.ToString("x") + ": " + ce.Message + ">" + Environment.NewLine);
         }
         catch (System.UnauthorizedAccessException ae) {
            Results.AddResult(resultsBox, "<ERROR: " + ae.Message + ">" + Environment.NewLine);
         }
         // Each of the three classes has its own entry and its own try block, so one refusal or
         // directory error does not stop the next class.
         DirectoryEntry tgtclass = new DirectoryEntry();
         tgtclass.Password = password;
         tgtclass.Username = userName;
         tgtclass.Path = "LDAP://" + directoryServer + (directoryServer.Length != 0 ? "/" : "") + "cn=cynotroTarget," + schemaDN;
         tgtclass.AuthenticationType = authentication;
         try {
            Results.AddResult(resultsBox, "...Modifying cynotroTarget." + Environment.NewLine);
            tgtclass.Properties["auxiliaryClass"].Add("cynotroLOMv100");
            tgtclass.CommitChanges();
            Results.AddResult(resultsBox, "<SUCCESS>" + Environment.NewLine);
         }
         catch (System.Runtime.InteropServices.COMException ce) {
            Results.AddResult(resultsBox, "<WARNING: 0x" + ce.ErrorCode.ToString("x") + ": " + ce.Message + ">" + Environment.NewLine);
         }
         catch (System.UnauthorizedAccessException ae) {
            Results.AddResult(resultsBox, "<ERROR: " + ae.Message + ">" + Environment.NewLine);
         }
         // Last of the three class changes; it receives the same auxiliary class value as the two
         // before it.
         DirectoryEntry polclass = new DirectoryEntry();
         polclass.Password = password;
         polclass.Username = userName;
         polclass.Path = "LDAP://" + directoryServer + (directoryServer.Length != 0 ? "/" : "") + "cn=cynotroPolicy," + schemaDN;
         polclass.AuthenticationType = authentication;
         try {
            Results.AddResult(resultsBox, "...Modifying cynotroPolicy." + Environment.NewLine);
            polclass.Properties["auxiliaryClass"].Add("cynotroLOMv100");
            polclass.CommitChanges();
            Results.AddResult(resultsBox, "<SUCCESS>" + Environment.NewLine);
         }
         catch (System.Runtime.InteropServices.COMException ce) {
            Results.AddResult(resultsBox, "<WARNING: 0x" + ce.ErrorCode.ToString("x") + ": " + ce.Message + ">" + Environment.NewLine);
         }
         catch (System.UnauthorizedAccessException ae) {
            Results.AddResult(resultsBox, "<ERROR: " + ae.Message + ">" + Environment.NewLine);
         }
      }

      /// <summary>
      /// Thread for display specifier install.
      /// </summary>
      void InstallThread()
      {
         // Steps run in a fixed order: naming contexts first, because every later path depends on
         // configDN or schemaDN, then display specifiers, context menus and schema classes.
         Results.AddResult(resultsBox, "Updating display specifiers." + Environment.NewLine);
         Results.AddResult(resultsBox, "-------- ------- ----------" + Environment.NewLine);
         try {
            GetConfigNamingContext();
         }
         catch (System.Runtime.InteropServices.COMException) {
            // The error is written already. An exception left unhandled on this worker thread
            // would terminate the process.
            return;
         }
         // Failures caught inside these four steps are only logged, so "<DONE.>" means the
         // sequence reached its end, not that every step succeeded.
         InstallhpqRoleDisplay();
         InstallhpqTargetDisplay();
         InstallContextMenus();
         BindAuxClasses();
         Results.AddResult(resultsBox, "<DONE.>" + Environment.NewLine);
      }

      /// <summary>
      /// Create a thread to install the display specifiers for AD.
      /// </summary>
      public void Install()
      {
         // Returns at once. The thread is neither kept nor joined, so the caller learns of
         // completion only from the text in the results box. A new Thread is a foreground thread
         // by default, so the process stays alive until the install finishes.
         Thread thr = new Thread(new ThreadStart(InstallThread));
         thr.Start();
      }
   }
}
