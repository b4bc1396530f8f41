/*
 * Registration attribute that makes an extra file extension open and behave like an .ascx file.
 * Register writes the extension under two editor keys, the language file-extension map, the
 * FileExtensions of three project types, a RelatedFiles entry and the shell file association.
 * Unregister removes the same entries. The extension is normalized once in the constructor, so
 * both methods build their key paths from the same dot-free value. Several instances may be
 * applied to one class, one per extension.
 */
using System;
using Microsoft.VisualStudio.Shell;

namespace Jalrovel.Reegenerator.VsPackage.Registration
{
    [AttributeUsage(System.AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class EmulateFileTypeAscxEditor : RegistrationAttribute
    {
        /// <summary>
        /// Stored without leading dots; the key paths add a single dot back where the registry
        /// layout needs one.
        /// </summary>
        public readonly string Extension;

        public EmulateFileTypeAscxEditor(string extension) {
            if (string.IsNullOrEmpty(extension)) {
                throw new ArgumentNullException(extension);
            }

            // Strips every leading dot, so ".foo", "..foo" and "foo" all become "foo"; an input
            // made only of dots is rejected by the next check.
            Extension = extension.TrimStart(".".ToCharArray());
            if (string.IsNullOrEmpty(Extension)) {
                throw new ArgumentNullException(extension);
            }
        }

        public override void Register(RegistrationContext context) {
            Key keyExtension;

            using (keyExtension = context.CreateKey(@"Editors\{25B02EE5-DB4E-48bd-A9BB-4FD280EB058B}\Extensions")) {
                // Each extension is one named value under the editor's Extensions key, with the
                // number as its data.
                keyExtension.SetValue(Extension, 39);
            }
            using (keyExtension = context.CreateKey(@"Editors\{F390D63C-F7D8-4E74-AA04-57C1ECF53D4D}\Extensions")) {
                keyExtension.SetValue(Extension, 40);
            }

            using (keyExtension = context.CreateKey(@"Languages\File Extensions\." + Extension)) {
                // The empty name sets the key's default value.
                keyExtension.SetValue(string.Empty, "{58E975A0-F8FE-11D2-A6AE-00104BCC7269}");
                keyExtension.SetValue("unused", "HTML");
            }

            using (keyExtension = context.CreateKey(@"Projects\{E24C65DC-7377-472b-9ABA-BC803B73C61A}\FileExtensions\." + Extension)) {
                keyExtension.SetValue("EditorFactoryNotify", "{F390D63C-F7D8-4E74-AA04-57C1ECF53D4D}");
            }

            // RelationType is stored on the extension's own key, and the related .cs and .vb
            // extensions are registered as empty subkeys beneath it.
            using (keyExtension = context.CreateKey(@"Projects\{E24C65DC-7377-472b-9ABA-BC803B73C61A}\RelatedFiles\." + Extension)) {
                keyExtension.SetValue("RelationType", 2);
                // The subkeys carry no values; the using blocks only close the handles.
                using (keyExtension.CreateSubkey(".cs")) {
                }
                using (keyExtension.CreateSubkey(".vb")) {
                }
            }
            using (keyExtension = context.CreateKey(@"Projects\{F184B08F-C81C-45F6-A57F-5ABD9991F28F}\FileExtensions\." + Extension)) {
                keyExtension.SetValue("EditorFactoryNotify", "{F390D63C-F7D8-4E74-AA04-57C1ECF53D4D}");
            }

            using (keyExtension = context.CreateKey(@"Projects\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\FileExtensions\." + Extension)) {
                keyExtension.SetValue("EditorFactoryNotify", "{F390D63C-F7D8-4E74-AA04-57C1ECF53D4D}");
            }

            using (keyExtension = context.CreateKey(@"ShellFileAssociations\." + Extension)) {
                keyExtension.SetValue(string.Empty, "VisualStudio.ascx.8.0");
            }
        }

        public override void Unregister(RegistrationContext context) {
            // The editors' Extensions keys are shared, so only this extension's value is removed.
            context.RemoveValue(@"Editors\{25B02EE5-DB4E-48bd-A9BB-4FD280EB058B}\Extensions", Extension);
            context.RemoveValue(@"Editors\{F390D63C-F7D8-4E74-AA04-57C1ECF53D4D}\Extensions", Extension);
            // Whole keys are removed here because each one is named after this extension alone.
            context.RemoveKey(@"Languages\File Extensions\." + Extension);
            context.RemoveKey(@"Projects\{E24C65DC-7377-472b-9ABA-BC803B73C61A}\FileExtensions\." + Extension);
            context.RemoveKey(@"Projects\{E24C65DC-7377-472b-9ABA-BC803B73C61A}\RelatedFiles\." + Extension);
            context.RemoveKey(@"Projects\{F184B08F-C81C-45F6-A57F-5ABD9991F28F}\FileExtensions\." + Extension);
            context.RemoveKey(@"Projects\{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}\FileExtensions\." + Extension);
            context.RemoveKey(@"ShellFileAssociations\." + Extension);
        }
    }
}
