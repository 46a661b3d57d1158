/*
 * Static installation helpers: they grant folder permissions, add or remove an Explorer
 * context-menu entry for every file type under HKEY_CLASSES_ROOT, and report whether the process
 * runs as an administrator. Writing under HKEY_CLASSES_ROOT normally needs elevation, which
 * IsAdministrator lets callers check first. The permission helper and the removal helper show
 * errors in a message box instead of throwing them.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using Microsoft.Win32;

namespace Effidit
{
    public class Setup
    {
        public static void AddSecurityControlToFolder(DirectoryInfo dir_info)
        {
            try
            {
                // The folder's existing rules are read and extended, not replaced, so earlier
                // entries stay in place.
                DirectorySecurity security = dir_info.GetAccessControl(AccessControlSections.All);
                // Add the FileSystemAccessRule to the security settings. 
                InheritanceFlags every_inheritance = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
                // Everyone may read and run the files; only the account running setup may change them.
                FileSystemAccessRule rule_everyone_read = new FileSystemAccessRule("Everyone", FileSystemRights.ReadAndExecute, every_inheritance, PropagationFlags.None, AccessControlType.Allow);
                // The current user's SID is used rather than a name, so the rule matches the
                // account running the code.
                FileSystemAccessRule rule_user_control = new FileSystemAccessRule(WindowsIdentity.GetCurrent().User, FileSystemRights.FullControl, every_inheritance, PropagationFlags.None, AccessControlType.Allow);
                bool modified;
                security.ModifyAccessRule(AccessControlModification.Add, rule_everyone_read, out modified);
                // Add merges each rule into the in-memory descriptor; nothing changes on disk
                // until SetAccessControl writes it back.
                security.ModifyAccessRule(AccessControlModification.Add, rule_user_control, out modified);
                // Set the new access settings.
                dir_info.SetAccessControl(security);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }


        public static void AddFileContextMenuItem(string item_name, string associated_app_path)
        {
            // The "*" class applies to all file types; it is opened writable so the menu item can
            // be created under it.
            RegistryKey key_shell = Registry.ClassesRoot.OpenSubKey("*\\shell", true); // means all file types
            if (key_shell == null) { key_shell = Registry.ClassesRoot.CreateSubKey("*\\shell"); }
            RegistryKey key_menu_item = key_shell.CreateSubKey(item_name);
            RegistryKey key_menu_item_cmd = key_menu_item.CreateSubKey("command");
            // For an application path P, the command becomes "P" "%1"; the quotes keep paths with
            // spaces intact, and Explorer substitutes the clicked file for %1.
            string cmd = string.Format("\"{0}\" \"%1\"", associated_app_path);
            key_menu_item_cmd.SetValue(string.Empty, cmd);
            // ",0" selects the first icon resource of the executable.
            key_menu_item.SetValue("Icon", associated_app_path + ",0");
            key_menu_item_cmd.Close();
            key_menu_item.Close();
            key_shell.Close();
        }


        public static void RemoveFileContextMenuItem(string item_name)
        {
            RegistryKey key_shell = null;
            try
            {
                key_shell = Registry.ClassesRoot.OpenSubKey("*\\shell", true); // means all file types
                if (key_shell == null) { key_shell = Registry.ClassesRoot.CreateSubKey("*\\shell"); }
                // DeleteSubKeyTree throws when the entry does not exist, so that case ends in the
                // catch and is shown to the user.
                key_shell.DeleteSubKeyTree(item_name);
                key_shell.Close();
            }
            catch (Exception ex)
            {
                // The shell key is closed on the failure path as well.
                if (key_shell != null) { key_shell.Close(); }
                MessageBox.Show(string.Format("错误：{0}", ex.ToString()));
            }
        }


        /// <summary>
        /// This only reports elevation; nothing here requests it.
        /// </summary>
        public static bool EnsureAdmin()
        {
            return IsAdministrator();
        }
        public static bool IsAdministrator()
        {
            bool isElevated;
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                isElevated = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
                // Any failure to read the identity or its role is treated as not elevated.
                isElevated = false;
            }
            return isElevated;
        }

       

    }
}
