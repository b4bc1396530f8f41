// Stand-in for Visual Studio (not a rebuild of it): the host verb that opens the package's options page as Tools >
// Options > Reegenerator does: the page loads its settings and its property grid shows its browsable properties by
// category; given an email address and serial number, they are typed into the page and Apply is pressed, which
// calls the page's OnApply as Visual Studio's dialog does. The message boxes and the licence dialog it opens are
// answered as DialogAnswers.cs says (OK, unless answers are given).
// The page is an MPF DialogPage, whose constructor can't run under Mono (it needs WPF's PresentationFramework: checked);
// so, as for VsPackage (DESIGN.md), the page is made without it (FormatterServices.GetUninitializedObject), and its
// own members, which need nothing that constructor sets, are called as Visual Studio calls them.
namespace VisualStudio
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Design;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Windows.Forms.Design;
    using Jalrovel.Reegenerator.VsPackage;
    using Microsoft.VisualStudio.Shell;

    public static partial class Program
    {
        [Verb("options", "[<email> <serial> [answer ...]]", "Shows the options page (Tools > Options > Reegenerator) as Visual Studio does: its"
              + " properties by category, '[...]' marking those with an editor. Given an email address and serial number (\"\" for none),"
              + " types them in and presses Apply, then prints whether Apply went through and the page as it loads again. Message boxes"
              + " are answered OK, the licence dialog declined, unless answers (button texts) are given.")]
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
            // PageApplyEventArgs is protected in DialogPage: Visual Studio's dialog reaches it from inside MPF.
            Type argsType = typeof(DialogPage).GetNestedType("PageApplyEventArgs", BindingFlags.NonPublic | BindingFlags.Public);
            object apply = Activator.CreateInstance(argsType, true);
            using (var user = new DialogAnswers(args.Skip(2), true))
            {
                typeof(DialogPage).GetMethod("OnApply", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(page, new[] { apply });
                foreach (string dialog in user.Seen)
                {
                    Console.WriteLine("dialog: " + dialog);
                }
            }
            bool applied = argsType.GetProperty("ApplyBehavior", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(apply).ToString() == "Apply";
            Console.WriteLine("Apply: {0}", applied ? "applied" : "refused, nothing saved");
            Console.WriteLine();
            page.LoadSettingsFromStorage();
            PrintOptions(page);
            return applied ? 0 : 1;
        }

        /// <summary>
        /// The page, made without the MPF constructor, which can't run under Mono (see the header), and sited as the
        /// package sites its pages: in a container whose site serves Visual Studio's services (the DTE).
        /// </summary>
        internal static OptionsPageGeneral NewOptionsPage(Ide ide)
        {
            var page = (OptionsPageGeneral)FormatterServices.GetUninitializedObject(typeof(OptionsPageGeneral));
            new PackageContainer(ide).Add(page);
            return page;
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
                if (service == typeof(IUIService))
                {
                    return ComProxy.Create<IUIService>(new UIService());
                }
                return ide.GetService(service) ?? base.GetService(service);
            }
        }

        /// <summary> Visual Studio's IUIService, as far as the page's window asks it: the dialog font. </summary>
        public sealed class UIService
        {
            public IDictionary Styles { get; } = new Hashtable { { "DialogFont", SystemFonts.DialogFont } };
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
