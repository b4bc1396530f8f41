// Stand-in for Visual Studio (not a rebuild of it): the host verb that opens the package's options page as Tools >
// Options > Reegenerator does: the page loads its settings and its property grid shows its browsable properties by
// category; given an email address and serial number, they are typed into the page and Apply is pressed, which
// calls the page's OnApply as Visual Studio's dialog does. The message boxes and the licence dialog it opens are
// answered as DialogAnswers.cs says: closed and printed, unless answers are given.
// The page is an MPF DialogPage, whose constructor can't run under Mono (it needs WPF's PresentationFramework: checked).
// So, as for VsPackage (DESIGN.md), the page is made without it (FormatterServices.GetUninitializedObject), then sited
// in a container as the package sites it. Its window handle, which its message boxes take as owner, comes from MPF's
// user32 window subclassing, which can't run here either: the page answers with its dialog's (HostedOptionsPage).
namespace VisualStudio
{
    using System;
    using System.ComponentModel;
    using System.Drawing.Design;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Windows.Forms;
    using Jalrovel.Reegenerator.VsPackage;
    using Microsoft.VisualStudio.Shell;

    public static partial class Program
    {
        [Verb("options", "[<email> <serial> [answer ...]]", "Shows the options page (Tools > Options > Reegenerator) as Visual Studio does: its"
              + " properties by category, '[...]' marking those with an editor. Given an email address and serial number (\"\" for none),"
              + " types them in and presses Apply, then prints whether Apply went through and the page as it loads again. Message boxes"
              + " are printed and closed, the licence dialog declined, unless answers (button texts) are given.")]
        private static int OptionsVerb(Ide ide, string[] args)
        {
            OptionsPageGeneral page = NewOptionsPage(ide);
            page.LoadSettingsFromStorage();
            PrintOptions(page);
            if (args.Length == 0)
            {
                return 0;
            }

            page.EmailAddress = args[0];
            page.SerialNumber = args.Length > 1 ? args[1] : string.Empty;
            bool applied;
            using (var user = new DialogAnswers(args.Skip(2), true))
            {
                applied = ApplyOptions(page);
                foreach (string dialog in user.Seen)
                {
                    Console.WriteLine("dialog: " + dialog);
                }
            }
            Console.WriteLine("Apply: {0}", applied ? "applied" : "refused, nothing saved");
            Console.WriteLine();
            page.LoadSettingsFromStorage();
            PrintOptions(page);
            return applied ? 0 : 1;
        }

        /// <summary> Presses the options dialog's Apply: the page's OnApply, as MPF calls it; true when Apply went through. </summary>
        public static bool ApplyOptions(OptionsPageGeneral page)
        {
            // PageApplyEventArgs is protected in DialogPage: Visual Studio's dialog reaches it from inside MPF.
            Type argsType = typeof(DialogPage).GetNestedType("PageApplyEventArgs", BindingFlags.NonPublic | BindingFlags.Public);
            object apply = Activator.CreateInstance(argsType, true);
            typeof(DialogPage).GetMethod("OnApply", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new[] { apply });
            return argsType.GetProperty("ApplyBehavior", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(apply).ToString() == "Apply";
        }

        /// <summary>
        /// The page, made without the MPF constructor, which can't run under Mono (see the header), and sited as the
        /// package sites its pages: in a container whose site serves Visual Studio's services (the DTE).
        /// </summary>
        public static OptionsPageGeneral NewOptionsPage(Ide ide)
        {
            var page = (OptionsPageGeneral)FormatterServices.GetUninitializedObject(typeof(HostedOptionsPage));
            new PackageContainer(ide).Add(page);
            return page;
        }

        /// <summary>
        /// The page itself in the stand-in's Options dialog. Only its window handle differs: MPF gets it by subclassing the
        /// page's window through user32 (RegisterWindowMessage), which can't run here, so the page answers with the handle
        /// of the Options dialog that holds it (a form not shown), which its message boxes take as owner.
        /// </summary>
        public sealed class HostedOptionsPage : OptionsPageGeneral, IWin32Window
        {
            private Form optionsDialog;

            IntPtr IWin32Window.Handle
            {
                get { return (optionsDialog ?? (optionsDialog = new Form { Text = "Options" })).Handle; }
            }
        }

        private sealed class PackageContainer : Container
        {
            private readonly Ide ide;

            public PackageContainer(Ide ide)
            {
                this.ide = ide;
            }

            protected override object GetService(Type service)
            {
                return ide.GetService(service) ?? base.GetService(service);
            }
        }

        private static void PrintOptions(OptionsPageGeneral page)
        {
            PropertyDescriptor[] properties = TypeDescriptor.GetProperties(page, new Attribute[] { BrowsableAttribute.Yes }).Cast<PropertyDescriptor>().ToArray();
            foreach (var category in properties.GroupBy(p => p.Category).OrderBy(g => g.Key))
            {
                Console.WriteLine(category.Key);
                foreach (PropertyDescriptor property in category.OrderBy(p => p.DisplayName))
                {
                    bool editor = property.GetEditor(typeof(UITypeEditor)) != null;
                    Console.WriteLine("  {0,-28} {1}{2}", property.DisplayName, property.GetValue(page), editor ? " [...]" : string.Empty);
                }
            }
        }
    }
}
