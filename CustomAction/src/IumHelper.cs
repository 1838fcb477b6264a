/*
 * Prepares a folder and a small XML descriptor for an update-manager component, and can reset the
 * folder's access rules. Callers create the folder first and then write the file into it. The
 * public methods report failure by logging through IMesssages and returning false. The private
 * helpers wrap any error in a plain Exception, which those public catches absorb.
 * SetRegistryPermissions acts only when no update-manager version is given: it switches off
 * inherited rules, then grants Everyone read, and SYSTEM and Administrators full control.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Xml;


namespace CustomAction
{
    public static class IumHelper
    {
        public static bool CreateIumRegistryFolder(IMesssages messages, string domainIdFolder)
        {
            try
            {
                // create folder
                if (!Directory.Exists(domainIdFolder))
                {
                    // Directory.CreateDirectory also builds any missing parent folders, so a
                    // nested domainIdFolder works.
                    Directory.CreateDirectory(domainIdFolder);
                }

                return true;
            }
            catch (Exception e)
            {
                messages.LogMessage("Error creating Intel Update Manager directory, error message: " + e.Message);
                return false;
            }
        }
	

        /// <summary>
        /// The path is built by plain concatenation, so domainIdFolder must end with a directory
        /// separator. assetIdFile becomes both the file name (plus .xml) and the text of the
        /// ServiceOfferingId element.
        /// </summary>
        public static bool CreateIumXmlFile(IMesssages messages, string domainIdFolder, string assetIdFile, string version)
        {
            try
            {
                // Converting first means a non-numeric version throws before the writer opens the
                // file, so no partial file is written in that case.
                var prodVersion = ConvertProductVersion(version);
                using (var oXmlOut = new XmlTextWriter(domainIdFolder + assetIdFile + ".xml", Encoding.UTF8))
                {
                    //Opens the document
                    oXmlOut.WriteStartDocument();

                    //Write child element
                    oXmlOut.Formatting = Formatting.Indented;
                    oXmlOut.WriteStartElement("ServiceOffering");

                    oXmlOut.WriteStartElement("ServiceOfferingId");
                    oXmlOut.WriteString(assetIdFile);
                    oXmlOut.WriteEndElement();

                    oXmlOut.WriteStartElement("Version");
                    // The version is written as the number from ConvertProductVersion, for example
                    // "10020003" for "1.2.3".
                    oXmlOut.WriteString(Convert.ToString(prodVersion));
                    oXmlOut.WriteEndElement();

                    oXmlOut.WriteEndElement();

                    //Ends the document.
                    oXmlOut.WriteEndDocument();

                    //close the writer
                    oXmlOut.Close();

                    return true;
                }
            }
            catch (Exception e)
            {
                messages.LogMessage("Error creating Intel Update Manager file, error message: " + e.Message);
                return false;
            }
        }


        /// <summary>
        /// An empty or null updateManagerVersion selects the permission reset. Any other value
        /// skips the reset and still returns true.
        /// </summary>
        public static bool SetRegistryPermissions(IMesssages messages, string registryFolder, string updateManagerVersion)
        {
            try
            {
                // This is the uninstall routines - don't go through all this if upgrading 
                // since the folder will be removed on uninstall
                if (String.IsNullOrEmpty(updateManagerVersion))
                {
                    // Create the directory info
                    DirectoryInfo dInfo = new DirectoryInfo(registryFolder);
                    DirectorySecurity dSecurity = dInfo.GetAccessControl();

                    // Remove users and set with proper permission (so we don't throw away permissions from the parent)
                    RemovePermissions(registryFolder);
                    // Inheritance is cut before the explicit grants are added. Because
                    // preserveInheritance is false, the inherited rules are dropped rather than
                    // copied, so afterwards the folder's access comes from its explicit rules,
                    // including the three added in SetPermissions.
                    SetPermissions(registryFolder);

                    // Set the new access settings.
                    dInfo.SetAccessControl(dSecurity);
                }

                return true;
            }
            catch (Exception e)
            {
                messages.LogMessage(
                    "Error setting permissions for Intel Update Manager directory, error message: " + e.Message);
                return false;
            }
        }
			

        /// <summary>
        /// Packs the first three dot-separated fields into one number as major*10000000 +
        /// minor*10000 + build. For example, "1.2.3" gives 10000000 + 20000 + 3 = 10020003. Fields
        /// past the third are ignored and fewer than three fields yield 0. A null version, or a
        /// field that does not parse as a 16-bit integer, raises the wrapped exception.
        /// </summary>
        private static double ConvertProductVersion(string version)
        {
            double prodVersion = 0.0F;
            try
            {
                var versionsFields = version.Split('.');
                if (versionsFields.Length >= 3)
                {
                    prodVersion = (((Convert.ToInt16(versionsFields[0])*10000000) + (Convert.ToInt16(versionsFields[1])*10000)) + Convert.ToInt16(versionsFields[2]));
                }
            }
            catch (Exception)
            {
                throw new Exception("Error converting product version to integer");
            }

            return prodVersion;
        }


        private static void RemovePermissions(string folder)
        {
             try
            {
                // Create the directory info
                var dInfo = new DirectoryInfo(folder);
                var dSecurity = dInfo.GetAccessControl();

                // Turn off inheritance for that folder
                dSecurity.SetAccessRuleProtection(true, false);
            
                // Finally apply the changes
                dInfo.SetAccessControl(dSecurity);
            }
            catch (Exception )
            {
                // The underlying exception is not kept, so SetRegistryPermissions logs only this
                // fixed text; SetPermissions and AddUserAccess behave the same way.
                throw new Exception("Error removing folder permissions");
            }
        }


        private static void SetPermissions(string folder)
        {
            try
            {
                // Create the directory info and set the new access settings.
                var dInfo = new DirectoryInfo(folder);
                var dSecurity = dInfo.GetAccessControl();

                // Use the well known sid to get around non-english os's
                var worldSid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

                // Set access settings
                dSecurity = AddUserAccess( dSecurity, worldSid, FileSystemRights.Read);
                dSecurity = AddUserAccess( dSecurity, new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), FileSystemRights.FullControl);
                dSecurity = AddUserAccess( dSecurity, new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), FileSystemRights.FullControl);

                //Finally apply the changes
                dInfo.SetAccessControl(dSecurity);
            }
            catch (Exception )
            {
                throw new Exception("Error setting folder permissions");
            }
        }


        /// <summary>
        /// Adds two allow rules for the identity: one that subfolders inherit and one that files
        /// inherit. With PropagationFlags.None, each rule also applies to the folder itself and
        /// keeps propagating below the first level.
        /// </summary>
        private static DirectorySecurity AddUserAccess(DirectorySecurity directory, IdentityReference identity, FileSystemRights rights)
        {
            try
            {
                directory.AddAccessRule(new FileSystemAccessRule(identity,
                                                            rights,
                                                            InheritanceFlags.ContainerInherit,
                                                            PropagationFlags.None,
                                                            AccessControlType.Allow));
                directory.AddAccessRule(new FileSystemAccessRule(identity,
                                                            rights,
                                                            InheritanceFlags.ObjectInherit,
                                                            PropagationFlags.None,
                                                            AccessControlType.Allow));
                return directory;
            }
            catch (Exception)
            {
                throw new Exception("Error adding user permissions");
            }
        }

        /// <summary>
        /// Adds the same pair of rules as the overload above, but the account is given by name.
        /// FileSystemAccessRule resolves that name as an NTAccount, so the account must exist on
        /// the machine.
        /// </summary>
        private static DirectorySecurity AddUserAccess(DirectorySecurity directory, string identity, FileSystemRights rights)
        {
            try
            {
                directory.AddAccessRule(new FileSystemAccessRule(identity,
                                                            rights,
                                                            InheritanceFlags.ContainerInherit,
                                                            PropagationFlags.None,
                                                            AccessControlType.Allow));
                directory.AddAccessRule(new FileSystemAccessRule(identity,
                                                            rights,
                                                            InheritanceFlags.ObjectInherit,
                                                            PropagationFlags.None,
                                                            AccessControlType.Allow));
                return directory;
            }
            catch (Exception)
            {
                throw new Exception("Error adding user permissions");
            }
        }
    }
}
