/*
 * Base for Visual Studio project-template wizards that fill the template's replacement tokens and
 * then tag and process the generated project. OnRunStarted decides four tokens from whether .NET
 * 3.0 or 3.5 is found in the registry, either adding WCF references or setting marker text that
 * subclasses strip out later. ProjectFinishedGenerating runs after that, storing the project-type
 * name as a custom property, optionally excluding the project from builds, and then running custom
 * tools.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Environment=System.Environment;
using EnvDTE;
namespace Jalrovel.BusinessCentric.Wizards.ProjectTemplates
{
    public abstract class BaseWizard : Reegenerator.Wizards.BaseWizard
    {
        /// <summary>
        /// The parameterless form builds the project and passes null, so the project type becomes
        /// the runtime class name, e.g. "Business" for the Business wizard.
        /// </summary>
        protected BaseWizard() : this(true, null)
        {
        }
        private readonly bool _shouldBuild;
        private readonly string _rgenProjectType;
        protected BaseWizard(bool shouldBuild, string rgenProjectType)
        {
            // Both null and empty fall back to the concrete type's name.
            if (string.IsNullOrEmpty(rgenProjectType))
            {
                rgenProjectType = GetType().Name;
            }
            _shouldBuild = shouldBuild;
            _rgenProjectType = rgenProjectType;
        }
        public override void ProjectFinishedGenerating(EnvDTE.Project project)
        {
            base.ProjectFinishedGenerating(project);
            Reegenerator.Wrappers.Project reegeneratorProject = Reegenerator.Wrappers.Project.FromProject(project);
            // Set before RunCustomTools so the property is already present on the project when the
            // custom tools run.
            reegeneratorProject.CustomProperties.Add("RgenProjectType", _rgenProjectType);
            if (!_shouldBuild)
            {
                DoNotBuildProject(project);
            }
            reegeneratorProject.RunCustomTools(true);
        }
        /// <summary>
        /// True when either v3.0 Setup reports InstallSuccess of 1 or the v3.5 key reports Install
        /// of 1; a missing key or value counts as not installed.
        /// </summary>
        internal static bool IsNet3Installed
        {
            get
            {
                using(RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.0\Setup"))
                {
                    if(key != null)
                    {
                        // When the key exists but the value does not, GetValue returns the default
                        // 0, which leads to false for this key.
                        object value = key.GetValue("InstallSuccess", 0);
                        int installResult;
                        if (value != null)
                        {
                            installResult = (int) value;
                        }
                        else
                        {
                            installResult = 0;
                        }
                         if (installResult == 1)
                             return true;
                    }
                }
                // Reached only when the 3.0 check did not return true.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5"))
                {
                    if (key != null)
                    {
                        object value = key.GetValue("Install", 0);
                        int installResult;
                        if (value != null)
                        {
                            installResult = (int)value;
                        }
                        else
                        {
                            installResult = 0;
                        }
                        if (installResult == 1)
                            return true;
                    }
                }
                return false;
            }    
        }
        public override bool OnRunStarted(Dictionary<string, string> replacementsDictionary)
        {
            // Subclasses call this first, so a false result here stops their own dialogs from
            // showing.
            if(!base.OnRunStarted(replacementsDictionary))
            {
                return false;
            }
            if (IsNet3Installed)
            {
                // With WCF available, the two assembly references go into the project file and
                // every marker token becomes empty, leaving the template text unchanged.
                replacementsDictionary.Add("$ServiceModelReference$", Environment.NewLine +
                                                                      @"    <Reference Include=""System.ServiceModel""/>" +
                                                                      Environment.NewLine +
                                                                      @"    <Reference Include=""System.Runtime.Serialization""/>");
                replacementsDictionary.Add("$CommentWCF$", string.Empty);
                replacementsDictionary.Add("$RemoveStart$", string.Empty);
                replacementsDictionary.Add("$RemoveEnd$", string.Empty);
            }
            else
            {
                replacementsDictionary.Add("$ServiceModelReference$", string.Empty);
                string comment;
                // $CommentWCF$ becomes the $LanguageComment$ value plus a space, or a single space
                // when that key is absent.
                if (!replacementsDictionary.TryGetValue("$LanguageComment$", out comment))
                {
                    comment = string.Empty;
                }
                replacementsDictionary.Add("$CommentWCF$", comment + " ");
                // These markers wrap template text that Business later deletes in post-processing;
                // each key must not already be in the dictionary, since Add is used.
                replacementsDictionary.Add("$RemoveStart$", "__RemoveStart__");
                replacementsDictionary.Add("$RemoveEnd$", "__RemoveEnd__");
            }
            return true;
        }
    }
}
